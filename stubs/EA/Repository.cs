// Stand-in for EA's Repository and App (EA itself is not to be had here): the members that the
// add-in calls, plus what the host stand-in needs. The model is a plain XML file, read on open and
// written back by Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EA
{
    public class App
    {
        // Outside code reaches the running EA through its App: here, the model the host has open.
        public Repository Repository => Repository.Active;
    }

    public class Repository
    {
        internal static Repository Active;
        private readonly string _path;
        private int _lastId;
        private Diagram _currentDiagram;
        private readonly Dictionary<string, object> _windows = new Dictionary<string, object>();

        public Collection Models { get; }
        /// <summary>
        /// BatchAppend is only stored here and changes nothing, while EA uses it to speed up many
        /// inserts in a row.
        /// </summary>
        public bool BatchAppend { get; set; }

        // Set by the host: the item selected in its tree, and how it shows an add-in's window.
        public object Context { get; set; }
        public Action<string, object> ShowWindow { get; set; }

        public Repository(string path)
        {
            _path = path;
            Models = new Collection((n, t) => new Package(this, n, 0));
            foreach (var x in XDocument.Load(path).Root.Elements("package"))
                LoadPackage(Models, x);
            Active = this;
        }

        /// <summary>
        /// Packages, elements and diagrams all take their new IDs from this one counter here, while
        /// EA numbers each kind on its own.
        /// </summary>
        internal int NextId() => ++_lastId;

        /// <summary>
        /// Only packages, elements and diagrams are told apart here, and any other context, such as
        /// a connector, gives otNone; EA reports the kind of such items as well.
        /// </summary>
        public ObjectType GetContextItemType() =>
            Context is Package ? ObjectType.otPackage : Context is Element ? ObjectType.otElement :
            Context is Diagram ? ObjectType.otDiagram : ObjectType.otNone;

        public dynamic GetContextObject() => Context;

        public Package GetTreeSelectedPackage() =>
            Context as Package ?? (Context is Element e ? GetPackageByID(e.PackageID) :
            Context is Diagram d ? GetPackageByID(d.PackageID) : null);

        /// <summary>
        /// The current diagram here is only what OpenDiagram last set and CloseDiagram has not
        /// cleared, not the diagram that the user has in front of them as in EA.
        /// </summary>
        public Diagram GetCurrentDiagram() => _currentDiagram;

        public void OpenDiagram(int diagramID) => _currentDiagram = GetDiagramByID(diagramID);

        public void CloseDiagram(int diagramID)
        {
            if (_currentDiagram?.DiagramID == diagramID) _currentDiagram = null;
        }

        public IEnumerable<Package> AllPackages() => All<Package>(Models, p => p.Packages);

        private IEnumerable<Element> AllElements() => AllPackages().SelectMany(p => All<Element>(p.Elements, e => e.Elements));

        private IEnumerable<Diagram> AllDiagrams() => AllPackages().SelectMany(p => p.Diagrams.Items.Cast<Diagram>());

        private static IEnumerable<T> All<T>(Collection c, Func<T, Collection> children) =>
            c.Items.Cast<T>().SelectMany(x => new[] { x }.Concat(All(children(x), children)));

        public Package GetPackageByID(int packageID) => AllPackages().First(p => p.PackageID == packageID);

        public Element GetElementByID(int elementID) => AllElements().First(e => e.ElementID == elementID);

        public Diagram GetDiagramByID(int diagramID) => AllDiagrams().First(d => d.DiagramID == diagramID);

        public Diagram GetDiagramByGuid(string guid) => AllDiagrams().First(d => d.DiagramGUID == guid);

        // Creates the control by its full type name, as EA does.
        public object AddWindow(string title, string controlName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(controlName)).First(t => t != null);
            return _windows[title] = Activator.CreateInstance(type);
        }

        public bool ShowAddinWindow(string title)
        {
            ShowWindow?.Invoke(title, _windows[title]);
            return true;
        }

        private int Id(XElement x)
        {
            int id = (int)x.Attribute("id");
            _lastId = Math.Max(_lastId, id);
            return id;
        }

        private static string Text(XElement x, string name) => (string)x.Attribute(name) ?? "";

        private void LoadPackage(Collection into, XElement x)
        {
            Package p = into.AddNew(Text(x, "name"), "");
            p.PackageID = Id(x);
            foreach (var c in x.Elements("package")) LoadPackage(p.Packages, c);
            foreach (var c in x.Elements("element")) LoadElement(p.Elements, c);
            foreach (var c in x.Elements("diagram"))
            {
                Diagram d = p.Diagrams.AddNew(Text(c, "name"), Text(c, "type"));
                d.DiagramID = Id(c);
                d.DiagramGUID = (string)c.Attribute("guid") ?? d.DiagramGUID;
                foreach (var o in c.Elements("object"))
                    d.DiagramObjects.AddNew(Text(o, "pos"), "").ElementID = (int)o.Attribute("element");
            }
        }

        private void LoadElement(Collection into, XElement x)
        {
            Element e = into.AddNew(Text(x, "name"), Text(x, "type"));
            e.ElementID = Id(x);
            e.Stereotype = Text(x, "stereotype");
            e.Alias = Text(x, "alias");
            foreach (var c in x.Elements("tag")) e.TaggedValues.AddNew(Text(c, "name"), Text(c, "value"));
            foreach (var c in x.Elements("attribute"))
            {
                Attribute a = e.Attributes.AddNew(Text(c, "name"), "");
                a.Alias = Text(c, "alias");
                a.Default = Text(c, "default");
            }
            foreach (var c in x.Elements("connector"))
            {
                Connector con = e.Connectors.AddNew("", Text(c, "type"));
                con.Stereotype = Text(c, "stereotype");
                con.SupplierID = (int)c.Attribute("supplier");
            }
            foreach (var c in x.Elements("element")) LoadElement(e.Elements, c);
        }

        // Writes the model back to its file; false when the file holds it already.
        public bool Save()
        {
            string xml = new XElement("model", Models.Items.Cast<Package>().Select(SavePackage)).ToString();
            if (File.ReadAllText(_path) == xml) return false;
            File.WriteAllText(_path, xml);
            return true;
        }

        private static XAttribute A(string name, object value) => new XAttribute(name, value ?? "");

        private static XElement SavePackage(Package p) => new XElement("package", A("id", p.PackageID), A("name", p.Name),
            p.Packages.Items.Cast<Package>().Select(SavePackage),
            p.Elements.Items.Cast<Element>().Select(SaveElement),
            p.Diagrams.Items.Cast<Diagram>().Select(d => new XElement("diagram",
                A("id", d.DiagramID), A("guid", d.DiagramGUID), A("name", d.Name), A("type", d.Type),
                d.DiagramObjects.Items.Cast<DiagramObject>().Select(o => new XElement("object",
                    A("element", o.ElementID), A("pos", $"l={o.left};r={o.right};t={o.top};b={o.bottom};"))))));

        private static XElement SaveElement(Element e) => new XElement("element",
            A("id", e.ElementID), A("name", e.Name), A("type", e.Type), A("stereotype", e.Stereotype), A("alias", e.Alias),
            e.TaggedValues.Items.Cast<TaggedValue>().Select(t => new XElement("tag", A("name", t.Name), A("value", t.Value))),
            e.Attributes.Items.Cast<Attribute>().Select(a => new XElement("attribute", A("name", a.Name), A("alias", a.Alias), A("default", a.Default))),
            e.Connectors.Items.Cast<Connector>().Select(c => new XElement("connector", A("type", c.Type), A("stereotype", c.Stereotype), A("supplier", c.SupplierID))),
            e.Elements.Items.Cast<Element>().Select(SaveElement));
    }
}
