// Stand-in for the Revit 2019 API (Autodesk.Revit.DB): the types and members the add-in uses.
// Elements come from the text model that Application.cs reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { }
    public enum BuiltInParameter { INVALID = -1 }
    public enum BuiltInParameterGroup { INVALID = -1, PG_IDENTITY_DATA = -5000100 }
    public enum StorageType { Integer, Double, String, ElementId }
    public enum ParameterType { Invalid, YesNo }
    public enum DisplayUnitType { DUT_METERS, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_INCHES }
    public enum ViewType { ThreeD }
    public enum ViewDetailLevel { Medium, Fine }
    public enum RenderNodeAction { Proceed, Skip }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : !ReferenceEquals(b, null) && a.IntegerValue == b.IntegerValue; }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
        public override bool Equals(object o) { return o is ElementId && this == (ElementId)o; }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
    }

    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator *(XYZ a, double f) { return new XYZ(a.X * f, a.Y * f, a.Z * f); }
        public double GetLength() { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? this : this * (1 / l); }
        public XYZ CrossProduct(XYZ b) { return new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X); }
        public bool IsAlmostEqualTo(XYZ b) { return (this - b).GetLength() < 1e-9; }
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        public Transform(Transform t) { BasisX = t.BasisX; BasisY = t.BasisY; BasisZ = t.BasisZ; Origin = t.Origin; }
        Transform() { }
        public static Transform Identity { get { return CreateTranslation(XYZ.Zero); } }
        public static Transform CreateTranslation(XYZ origin) { return new Transform { BasisX = new XYZ(1, 0, 0), BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1), Origin = origin }; }
        // A turn of the given angle (radians) about the vertical axis, then a move.
        internal static Transform Create(XYZ origin, double angle)
        {
            Transform t = CreateTranslation(origin);
            t.BasisX = new XYZ(Math.Cos(angle), Math.Sin(angle), 0);
            t.BasisY = new XYZ(-Math.Sin(angle), Math.Cos(angle), 0);
            return t;
        }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }
        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public bool AlmostEqual(Transform t) { return BasisX.IsAlmostEqualTo(t.BasisX) && BasisY.IsAlmostEqualTo(t.BasisY) && BasisZ.IsAlmostEqualTo(t.BasisZ) && Origin.IsAlmostEqualTo(t.Origin); }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        /// <summary>
        /// Always true in this stub, whereas Revit reports false for a color that holds no valid
        /// value, as a material's color can.
        /// </summary>
        public bool IsValid { get { return true; } }
    }

    public class DoubleArray : IEnumerable
    {
        readonly double[] values;
        public DoubleArray(IEnumerable<double> values) { this.values = values.ToArray(); }
        public IEnumerator GetEnumerator() { return values.GetEnumerator(); }
    }

    public class Category
    {
        internal Category(int id, string name) { Id = new ElementId(id); Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
    }

    public class Categories
    {
        readonly Dictionary<int, Category> byId = new Dictionary<int, Category>();
        internal Category Get(int id, string name) { Category c; if (!byId.TryGetValue(id, out c)) byId.Add(id, c = new Category(id, name)); return c; }
        public Category this[BuiltInCategory category] { get { Category c; byId.TryGetValue((int)category, out c); return c; } }
    }

    public class Definition
    {
        public string Name { get; internal set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
    }

    public class Parameter
    {
        internal object Value;
        internal BuiltInParameter BuiltIn = BuiltInParameter.INVALID;
        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }
        public bool HasValue { get { return Value != null; } }
        public string AsString() { return Value as string; }
        public int AsInteger() { return Value is int ? (int)Value : 0; }
        /// <summary>
        /// This stub writes the raw stored value in invariant culture, whereas Revit formats the
        /// value as its user interface shows it, in the document's display units.
        /// </summary>
        public string AsValueString() { return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
        public ElementId AsElementId() { return Value as ElementId ?? ElementId.InvalidElementId; }
    }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameterGroup group) { return group == BuiltInParameterGroup.PG_IDENTITY_DATA ? "Identity Data" : group == BuiltInParameterGroup.INVALID ? "Other" : group.ToString(); }
    }

    public static class UnitUtils
    {
        // Revit's internal length unit is the foot.
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS: return value / 0.3048;
                case DisplayUnitType.DUT_CENTIMETERS: return value / 30.48;
                case DisplayUnitType.DUT_MILLIMETERS: return value / 304.8;
                case DisplayUnitType.DUT_DECIMAL_INCHES: return value / 12;
                default: return value;
            }
        }
    }

    public class ElementSet { }
    public class CategorySet { }

    public class Element
    {
        internal List<Box> Boxes = new List<Box>();
        internal List<Parameter> Parameters = new List<Parameter>();
        internal ElementId TypeId = ElementId.InvalidElementId;
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; } = "";
        public Category Category { get; internal set; }
        public Document Document { get; internal set; }
        /// <summary>
        /// Always InvalidElementId in this stub; Revit gives the id of the group that holds the
        /// element.
        /// </summary>
        public ElementId GroupId { get { return ElementId.InvalidElementId; } }
        public bool Pinned { get; set; }
        public bool IsValidObject { get { return Document != null && Document.GetElement(Id) == this; } }
        public ElementId GetTypeId() { return TypeId; }
        public Parameter get_Parameter(BuiltInParameter parameter) { return Parameters.FirstOrDefault(p => p.BuiltIn == parameter && p.BuiltIn != BuiltInParameter.INVALID); }
        public IList<Parameter> GetOrderedParameters() { return Parameters.ToList(); }

        // The boxes of the element (placed by its transform), in model space.
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            List<XYZ> corners = WorldBoxes().SelectMany(b => new[] { b.Min, b.Max }).ToList();
            if (corners.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)),
                Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z))
            };
        }

        internal virtual IEnumerable<Box> WorldBoxes() { return Boxes; }
    }

    // A box of an element's geometry, tessellated into 12 triangles.
    internal class Box
    {
        public XYZ Min, Max;
        public ElementId MaterialId = ElementId.InvalidElementId;

        internal Box Moved(Transform t)
        {
            XYZ[] corners = Enumerable.Range(0, 8).Select(i => t.OfPoint(new XYZ((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z))).ToArray();
            return new Box { Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)), Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)), MaterialId = MaterialId };
        }

        internal PolymeshTopology Tessellate()
        {
            List<XYZ> points = new List<XYZ>();
            List<UV> uvs = new List<UV>();
            List<PolymeshFacet> facets = new List<PolymeshFacet>();
            XYZ size = Max - Min;
            for (int axis = 0; axis < 3; axis++)
                for (int side = 0; side < 2; side++)
                {
                    int a = (axis + 1) % 3, b = (axis + 2) % 3, first = points.Count;
                    for (int corner = 0; corner < 4; corner++)
                    {
                        double[] p = new double[3];
                        p[axis] = side;
                        p[a] = corner & 1;
                        p[b] = corner >> 1;
                        points.Add(new XYZ(Min.X + p[0] * size.X, Min.Y + p[1] * size.Y, Min.Z + p[2] * size.Z));
                        uvs.Add(new UV(p[a], p[b]));
                    }
                    facets.Add(new PolymeshFacet(first, first + 1, first + 3));
                    facets.Add(new PolymeshFacet(first, first + 3, first + 2));
                }
            return new PolymeshTopology(points, uvs, facets);
        }
    }

    public class ElementType : Element { }
    public class FamilySymbol : ElementType { }
    /// <summary>
    /// Always InvalidElementId in this stub; Revit gives the id of the parent link type when the
    /// link is nested in another link.
    /// </summary>
    public class RevitLinkType : ElementType { public ElementId GetParentId() { return ElementId.InvalidElementId; } }

    public class Material : Element
    {
        public Color Color { get; internal set; }
        public int Transparency { get; internal set; }
        public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
        internal Asset Asset;
        public Asset GetRenderingAsset() { return Asset; }
    }

    public class Instance : Element
    {
        internal Transform Placement = Transform.Identity;
        public Transform GetTransform() { return Placement; }
    }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol { get { return Document.GetElement(TypeId) as FamilySymbol; } }
        internal override IEnumerable<Box> WorldBoxes() { return Symbol.Boxes.Select(b => b.Moved(Placement)); }
    }

    public class RevitLinkInstance : Instance
    {
        internal Document Linked;
        internal override IEnumerable<Box> WorldBoxes() { return Linked.Model.SelectMany(e => e.WorldBoxes()).Select(b => b.Moved(Placement)); }
    }

    // A light: a point source placed by its transform.
    internal class LightElement : Instance { }

    public class View : Element
    {
        public ViewType ViewType { get; internal set; }
        public bool IsTemplate { get; internal set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public ElementId ViewTemplateId { get; internal set; } = ElementId.InvalidElementId;
        public bool CanModifyDetailLevel() { return !IsTemplate; }
        public override BoundingBoxXYZ get_BoundingBox(View view) { return null; }
    }

    public class ViewPlan : View { public bool HasDetailLevel() { return true; } }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eye, XYZ up, XYZ forward) { EyePosition = eye; UpDirection = up; ForwardDirection = forward; }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class View3D : View
    {
        internal ViewOrientation3D Orientation;
        internal BoundingBoxXYZ SectionBox;
        public bool IsSectionBoxActive { get { return SectionBox != null; } }
        public BoundingBoxXYZ GetSectionBox() { return SectionBox; }
        public ViewOrientation3D GetOrientation() { return Orientation; }
    }

    public class ProjectPosition
    {
        public double Angle { get; internal set; }
        public double EastWest { get; internal set; }
        public double Elevation { get; internal set; }
        public double NorthSouth { get; internal set; }
    }

    public class SiteLocation : Element
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
        public double TimeZone { get; internal set; }
    }

    public class ProjectLocation : Element
    {
        /// <summary>
        /// This stub ignores the point and gives a position of all zeros, while Revit gives the
        /// shared-coordinate offsets, elevation and angle at that point.
        /// </summary>
        public ProjectPosition GetProjectPosition(XYZ point) { return new ProjectPosition(); }
        public SiteLocation GetSiteLocation() { return Document.SiteLocation; }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> elements;
        public FilteredElementCollector(Document document) { elements = document.Elements; }
        /// <summary>
        /// The view id is ignored in this stub, which yields every model element, while Revit
        /// yields only the elements visible in that view.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) { elements = document.Model; }
        public FilteredElementCollector OfClass(Type type) { elements = elements.Where(type.IsInstanceOfType); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { elements = elements.Where(e => !(e is ElementType)); return this; }
        public IList<Element> ToElements() { return elements.ToList(); }
        public IEnumerator<Element> GetEnumerator() { return elements.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// This stub does nothing. Start and Commit return no status, Dispose never rolls back, and
    /// nothing checks that changes happen inside a started transaction. Revit refuses document
    /// changes made outside one and rolls back a transaction that was not committed.
    /// </summary>
    public class Transaction : IDisposable
    {
        public Transaction(Document document) { }
        public void Start(string name) { }
        public void Commit() { }
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.DB.Architecture { public class Room : Element { } }
