// Stand-in for Revit's API (namespace Autodesk.Revit): not Revit, only what the exporter calls
// and what a host needs to build a model. Written from the exporter's calls.
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.Geometry;
using Autodesk.Revit.Parameters;

namespace Autodesk.Revit
{
    public interface IExternalCommand
    {
        public enum Result
        {
            Succeeded,
            Cancelled
        }

        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public Application Application { get; set; }
    }

    public class Application
    {
        public Document ActiveDocument { get; set; }
    }

    public enum UnitSystem
    {
        Imperial,
        Metric
    }

    public class Document
    {
        private readonly List<Element> elements = new List<Element>();

        /// <summary>
        /// Left unset this is Imperial, the enum's first value, whereas Revit reports the project's
        /// own setting.
        /// </summary>
        public UnitSystem DisplayUnitSystem { get; set; }
        public Selection Selection { get; } = new Selection();
        public ElementIterator Elements
        {
            get { return new ElementIterator(elements); }
        }

        public void Add(Element element)
        {
            elements.Add(element);
            element.Document = this;
            // Revit creates elements through its creation API and assigns their ids itself; here
            // Add appends and numbers them 1, 2, 3 in the order of adding.
            element.Id = new ElementId(elements.Count);
        }

        public Element get_Element(ref ElementId id)
        {
            foreach (Element element in elements)
            {
                if (element.Id.Value == id.Value)
                    return element;
            }
            return null;
        }
    }

    public class Selection
    {
        public ElementSet Elements { get; } = new ElementSet();
    }

    public class ElementIterator
    {
        private readonly List<Element> elements;
        private int index = -1;

        internal ElementIterator(List<Element> elements)
        {
            this.elements = elements;
        }

        public object Current
        {
            get { return elements[index]; }
        }

        public bool MoveNext()
        {
            index++;
            return index < elements.Count;
        }

        public void Reset()
        {
            index = -1;
        }
    }

    public class ElementSet : ItemArray<Element>
    {
    }

    public struct ElementId
    {
        internal ElementId(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class Element
    {
        public string Name { get; set; }
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public Location Location { get; set; }
        public ParameterSet Parameters { get; } = new ParameterSet();

        public Parameter get_Parameter(BuiltInParameter id)
        {
            foreach (Parameter parameter in Parameters)
            {
                if (parameter.BuiltIn == id)
                    return parameter;
            }
            return null;
        }
    }

    public class Parameter
    {
        private readonly double doubleValue;
        private readonly ElementId elementIdValue;

        /// <summary>
        /// Revit's Parameter has no public constructor. Here each parameter is built with one fixed
        /// value, and a built-in parameter's definition name is its enum number as text, not
        /// Revit's parameter name.
        /// </summary>
        public Parameter(BuiltInParameter id, double value)
        {
            BuiltIn = id;
            Definition = new Definition(id.ToString());
            StorageType = StorageType.Double;
            doubleValue = value;
        }

        public Parameter(string name, ElementId value)
        {
            Definition = new Definition(name);
            StorageType = StorageType.ElementId;
            elementIdValue = value;
        }

        internal BuiltInParameter? BuiltIn { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }

        public double AsDouble()
        {
            return doubleValue;
        }

        public ElementId AsElementId()
        {
            return elementIdValue;
        }
    }

    public class ParameterSet : ItemArray<Parameter>
    {
    }

    public class ItemArray<T> : IEnumerable
    {
        private readonly List<T> items = new List<T>();

        public int Size
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public void Append(T item)
        {
            items.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class Location
    {
    }

    public class LocationPoint : Location
    {
        public double Rotation { get; set; }
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; set; }
    }
}
