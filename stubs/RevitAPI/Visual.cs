// Stand-in for the Revit 2019 API: rendering assets (Autodesk.Revit.DB.Visual).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetPropertyType { Unknown, Boolean, Integer, Double44, String, Distance, Reference, List }
    public enum AssetType { Appearance }

    public class AssetProperty
    {
        internal List<AssetProperty> Connected = new List<AssetProperty>();
        public string Name { get; internal set; } = "";
        public virtual AssetPropertyType Type { get { return AssetPropertyType.Unknown; } }
        public int NumberOfConnectedProperties { get { return Connected.Count; } }
        public AssetProperty GetConnectedProperty(int index) { return Connected[index]; }
        public IList<AssetProperty> GetAllConnectedProperties() { return Connected.ToList(); }
    }

    public class AssetProperties : AssetProperty
    {
        internal List<AssetProperty> Properties = new List<AssetProperty>();
        public int Size { get { return Properties.Count; } }
        public AssetProperty Get(int index) { return Properties[index]; }
        public AssetProperty FindByName(string name) { return Properties.FirstOrDefault(p => p.Name == name); }
    }

    public class Asset : AssetProperties
    {
        public override AssetPropertyType Type { get { return AssetPropertyType.Reference; } }
        /// <summary>
        /// Always Appearance in this stub; Revit reports the asset's own type, which can also be
        /// structural or thermal, among others.
        /// </summary>
        public AssetType AssetType { get { return AssetType.Appearance; } }
        public string LibraryName { get; internal set; } = "";
    }

    public class AssetPropertyString : AssetProperty
    {
        public string Value { get; internal set; } = "";
        public override AssetPropertyType Type { get { return AssetPropertyType.String; } }
    }

    public class AssetPropertyDistance : AssetProperty
    {
        public double Value { get; internal set; }
        public DisplayUnitType DisplayUnitType { get; internal set; }
        public override AssetPropertyType Type { get { return AssetPropertyType.Distance; } }
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        internal double[] Values = new double[4];
        public override AssetPropertyType Type { get { return AssetPropertyType.Double44; } }
        public IList<double> GetValueAsDoubles() { return Values.ToList(); }
    }

    public class AssetPropertyReference : AssetProperty
    {
        public override AssetPropertyType Type { get { return AssetPropertyType.Reference; } }
    }

    public class AssetPropertyList : AssetProperty
    {
        internal List<AssetProperty> Values = new List<AssetProperty>();
        public override AssetPropertyType Type { get { return AssetPropertyType.List; } }
        public IList<AssetProperty> GetValue() { return Values.ToList(); }
    }

    public class AssetPropertyInteger : AssetProperty
    {
        public int Value { get; internal set; }
        public override AssetPropertyType Type { get { return AssetPropertyType.Integer; } }
    }

    public class AssetPropertyBoolean : AssetProperty
    {
        public bool Value { get; internal set; }
        public override AssetPropertyType Type { get { return AssetPropertyType.Boolean; } }
    }
}
