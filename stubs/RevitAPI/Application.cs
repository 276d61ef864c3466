// Stand-in for Revit 2019 (the host): its application opens a small text model file
// in place of a .rvt project, and applies a changed model file raising DocumentChanged.
//
// Model file format: one item a line, "kind key=value ...", a value with spaces in "quotes";
// '#' starts a comment. Lengths in feet, angles in degrees, ids are integers.
//   document path=C:\Projects\House.rvt      the document's PathName (default: the file's path)
//   material id=10 name=Brick color=200,80,60 transparency=0 texture=brick.png
//   view id=20 name={3D} eye=30,-30,20 forward=-1,1,-0.5 up=0,0,1 active template
//   element id=30 name=Wall category=-2000011 categoryname=Walls
//   symbol id=40 name=Chair category=-2000080 categoryname=Furniture
//   box min=0,0,0 max=10,1,3 material=10     a box of the element or symbol above it
//   parameter name=Mark value="W 01" group=-5000100
//                                            a parameter of the element or symbol above it: a number is
//                                            a Double, other text a String; group: its BuiltInParameterGroup
//                                            (none: "Other"); id=N for a built-in one, as get_Parameter asks
//   instance id=41 symbol=40 name=Chair origin=2,2,0 rotation=90
//   light id=50 name=Lamp origin=5,5,3
//   link id=60 file=linked.txt origin=20,0,0 a linked model file (path relative to this one)
//   select ids=30,41                         the current selection
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal List<Element> Elements = new List<Element>();
        internal List<ElementId> Selection = new List<ElementId>();
        internal Dictionary<int, string> Signatures = new Dictionary<int, string>();
        internal Categories Categories = new Categories();
        public ApplicationServices.Application Application { get; internal set; }
        internal bool Closed;

        internal IEnumerable<Element> Model { get { return Elements.Where(e => e.GetType() == typeof(Element) || e is Instance); } }
        public string PathName { get; internal set; } = "";
        public string Title { get { return Path.GetFileNameWithoutExtension(PathName); } }
        public View ActiveView { get; internal set; }
        public bool IsValidObject { get { return !Closed; } }
        public SiteLocation SiteLocation { get; } = new SiteLocation { Name = "Site" };
        public ProjectLocation ActiveProjectLocation { get { return new ProjectLocation { Name = "Internal", Document = this }; } }
        public Element GetElement(ElementId id) { return id == null ? null : Elements.FirstOrDefault(e => e.Id == id); }

        /// <summary>
        /// saveModified is ignored, nothing is written to disk and the result is always true. Revit
        /// saves the changes when the flag is true.
        /// </summary>
        public bool Close(bool saveModified)
        {
            Application.Close(this);
            return true;
        }

        internal static Document Read(ApplicationServices.Application application, string file)
        {
            Document doc = new Document { Application = application, PathName = Path.GetFullPath(file) };
            Element owner = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Split('#')[0].Trim();
                if (line == "") continue;
                string kind = line.Split(' ')[0];
                Dictionary<string, string> v = Regex.Matches(line, "(\\w+)=(\"[^\"]*\"|\\S+)").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
                HashSet<string> flags = new HashSet<string>(line.Split(' ').Skip(1).Where(w => !w.Contains("=")));
                Element e = null;
                switch (kind)
                {
                    case "document": doc.PathName = v["path"]; break;
                    case "material":
                        Material material = new Material { Color = new Color(Bytes(v["color"])[0], Bytes(v["color"])[1], Bytes(v["color"])[2]), Transparency = Int(v, "transparency") };
                        e = material;
                        if (v.ContainsKey("texture"))
                        {
                            Asset asset = new Asset { Name = v["name"] + "_asset" };
                            asset.Properties.Add(new AssetPropertyString { Name = "unifiedbitmap_Bitmap", Value = v["texture"] });
                            AppearanceAssetElement appearance = new AppearanceAssetElement { Id = new ElementId(1000000 + Int(v, "id")), Name = asset.Name, Asset = asset, Document = doc };
                            doc.Elements.Add(appearance);
                            material.AppearanceAssetId = appearance.Id;
                        }
                        break;
                    case "view":
                        View3D view = new View3D { ViewType = ViewType.ThreeD, IsTemplate = flags.Contains("template"), Orientation = new ViewOrientation3D(Point(v, "eye"), Point(v, "up"), Point(v, "forward")) };
                        if (flags.Contains("active")) doc.ActiveView = view;
                        e = view;
                        break;
                    case "element": e = owner = new Element(); break;
                    case "symbol": e = owner = new FamilySymbol(); break;
                    case "box": owner.Boxes.Add(new Box { Min = Point(v, "min"), Max = Point(v, "max"), MaterialId = new ElementId(Int(v, "material", -1)) }); doc.Signatures[owner.Id.IntegerValue] += line; break;
                    case "parameter":
                        double number;
                        bool isNumber = double.TryParse(v["value"], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                        owner.Parameters.Add(new Parameter { BuiltIn = (BuiltInParameter)Int(v, "id", -1), Value = isNumber ? (object)number : v["value"], StorageType = isNumber ? StorageType.Double : StorageType.String, Definition = new Definition { Name = v["name"], ParameterGroup = (BuiltInParameterGroup)Int(v, "group", -1) } });
                        doc.Signatures[owner.Id.IntegerValue] += line;
                        break;
                    case "instance": e = new FamilyInstance { TypeId = new ElementId(Int(v, "symbol")), Placement = Placement(v) }; break;
                    case "light": e = new LightElement { Placement = Placement(v) }; v["category"] = "-2001120"; v["categoryname"] = "Lighting Fixtures"; break;
                    case "link":
                        RevitLinkType type = new RevitLinkType { Id = new ElementId(1000000 + Int(v, "id")), Name = v["file"], Document = doc };
                        doc.Elements.Add(type);
                        Document linked = Read(application, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), v["file"]));
                        e = new RevitLinkInstance { TypeId = type.Id, Placement = Placement(v), Linked = linked };
                        break;
                    case "select": doc.Selection = v["ids"].Split(',').Select(s => new ElementId(int.Parse(s))).ToList(); break;
                    default: throw new FormatException("Unknown model line: " + raw);
                }
                if (e == null) continue;
                e.Id = new ElementId(Int(v, "id"));
                e.Name = v.ContainsKey("name") ? v["name"] : (v.ContainsKey("file") ? v["file"] : "");
                e.Document = doc;
                if (v.ContainsKey("category")) e.Category = doc.Categories.Get(Int(v, "category"), v.ContainsKey("categoryname") ? v["categoryname"] : "");
                doc.Elements.Add(e);
                doc.Signatures[e.Id.IntegerValue] = line;
            }
            if (doc.ActiveView == null) doc.ActiveView = doc.Elements.OfType<View3D>().FirstOrDefault(view => !view.IsTemplate);
            return doc;
        }

        static int Int(Dictionary<string, string> v, string key, int missing = 0) { return v.ContainsKey(key) ? int.Parse(v[key], CultureInfo.InvariantCulture) : missing; }
        static double[] Numbers(string text) { return text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray(); }
        static byte[] Bytes(string text) { return Numbers(text).Select(d => (byte)d).ToArray(); }
        static XYZ Point(Dictionary<string, string> v, string key) { double[] p = Numbers(v[key]); return new XYZ(p[0], p[1], p[2]); }
        static Transform Placement(Dictionary<string, string> v)
        {
            double angle = v.ContainsKey("rotation") ? double.Parse(v["rotation"], CultureInfo.InvariantCulture) * Math.PI / 180 : 0;
            return Transform.Create(Point(v, "origin"), angle);
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        readonly Document document;
        readonly ICollection<ElementId> added, modified, deleted;
        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted) { this.document = document; this.added = added; this.modified = modified; this.deleted = deleted; }
        public Document GetDocument() { return document; }
        public ICollection<ElementId> GetAddedElementIds() { return added; }
        public ICollection<ElementId> GetModifiedElementIds() { return modified; }
        public ICollection<ElementId> GetDeletedElementIds() { return deleted; }
    }

    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal static Application Current;
        internal Document ActiveDocument;

        /// <summary>
        /// Revit gives add-ins no public constructor for its Application. Here the constructor is
        /// public and the newest instance becomes Current.
        /// </summary>
        public Application() { Current = this; }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public Document OpenDocumentFile(string file)
        {
            ActiveDocument = Document.Read(this, file);
            // Only DocumentOpened is raised, after the file has been read. Revit also raises
            // DocumentOpening before it opens a file.
            if (DocumentOpened != null) DocumentOpened(this, new DocumentOpenedEventArgs(ActiveDocument));
            return ActiveDocument;
        }

        // The stand-in's edit: the document takes the content of a changed model file,
        // and DocumentChanged reports the elements added, modified and deleted.
        public void ApplyModelFile(Document document, string file)
        {
            Document changed = Document.Read(this, file);
            List<ElementId> added = new List<ElementId>(), modified = new List<ElementId>(), deleted = new List<ElementId>();
            // Changes come from a text comparison of signatures, not from a transaction as in
            // Revit. Any textual difference counts as modified, spacing included. Box and
            // parameter lines count toward the element or symbol above them, so editing a symbol's
            // box reports the symbol and not its instances.
            foreach (KeyValuePair<int, string> s in changed.Signatures)
            {
                string before;
                if (!document.Signatures.TryGetValue(s.Key, out before)) added.Add(new ElementId(s.Key));
                else if (before != s.Value) modified.Add(new ElementId(s.Key));
            }
            deleted.AddRange(document.Signatures.Keys.Where(id => !changed.Signatures.ContainsKey(id)).Select(id => new ElementId(id)));
            int activeId = document.ActiveView == null ? -1 : document.ActiveView.Id.IntegerValue;
            document.Elements = changed.Elements;
            document.Signatures = changed.Signatures;
            document.Selection = changed.Selection;
            foreach (Element e in document.Elements) e.Document = document;
            document.ActiveView = document.GetElement(new ElementId(activeId)) as View ?? changed.ActiveView;
            if (DocumentChanged != null) DocumentChanged(this, new DocumentChangedEventArgs(document, added, modified, deleted));
        }

        internal void Close(Document document)
        {
            // Only DocumentClosing is raised. Revit follows a close with DocumentClosed as well.
            if (DocumentClosing != null) DocumentClosing(this, new DocumentClosingEventArgs(document));
            document.Closed = true;
            if (ActiveDocument == document) ActiveDocument = null;
        }
    }
}
