// Stand-in for Revit's API (namespace Autodesk.Revit.Elements): not Revit.
using Autodesk.Revit.Structural;
using Autodesk.Revit.Structural.Enums;

namespace Autodesk.Revit.Elements
{
    public class Wall : Element
    {
        public AnalyticalModel AnalyticalModel { get; set; }
        public double Width { get; set; }
        public WallType WallType { get; set; }
    }

    public class Floor : Element
    {
        public AnalyticalModel AnalyticalModel { get; set; }
        public FloorType FloorType { get; set; }
    }

    /// <summary>
    /// CeilingAndFloor is empty here and Floor derives straight from Element, unlike Revit, where
    /// Floor is a CeilingAndFloor.
    /// </summary>
    public class CeilingAndFloor : Element
    {
    }

    public class ContFooting : Element
    {
    }

    public class FamilyInstance : Element
    {
        public StructuralType StructuralType { get; set; }
        public AnalyticalModel AnalyticalModel { get; set; }
    }

    public class Material : Element
    {
    }

    public class WallType
    {
        public CompoundStructure CompoundStructure { get; set; }
    }

    public class FloorType
    {
        public CompoundStructure CompoundStructure { get; set; }
    }

    public class CompoundStructure
    {
        public CompoundStructureLayerArray Layers { get; } = new CompoundStructureLayerArray();
    }

    public class CompoundStructureLayerArray : ItemArray<CompoundStructureLayer>
    {
    }

    public class CompoundStructureLayer
    {
        public Material Material { get; set; }
    }
}
