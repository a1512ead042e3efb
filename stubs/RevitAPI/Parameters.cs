// Stand-in for Revit's API (namespace Autodesk.Revit.Parameters): not Revit.
namespace Autodesk.Revit.Parameters
{
    public enum BuiltInParameter
    {
    }

    public enum StorageType
    {
        Double,
        ElementId
    }

    public class Definition
    {
        internal Definition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
