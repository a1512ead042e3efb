// Stand-in for Revit's API (namespace Autodesk.Revit.Parameters): not Revit.
namespace Autodesk.Revit.Parameters
{
    public enum BuiltInParameter
    {
    }

    public enum StorageType
    {
        None,
        Double,
        ElementId
    }

    public class Definition
    {
        public Definition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
