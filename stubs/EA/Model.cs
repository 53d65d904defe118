// Stand-in for EA's model objects (EA's interop assembly is not to be had here): the members that
// the add-in calls. Update() changes nothing: the host writes the whole model back to its file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EA
{
    public class Package
    {
        public int PackageID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
        public Collection Packages { get; }
        public Collection Elements { get; }
        public Collection Diagrams { get; }

        internal Package(Repository repository, string name, int parentId)
        {
            PackageID = repository.NextId();
            Name = name;
            ParentID = parentId;
            Packages = new Collection((n, t) => new Package(repository, n, PackageID));
            Elements = new Collection((n, t) => new Element(repository, n, t, PackageID));
            Diagrams = new Collection((n, t) => new Diagram(repository, n, t, PackageID));
        }

        public bool Update() => true;
    }

    public interface IDualElement
    {
        Collection TaggedValuesEx { get; }
    }

    public class Element : IDualElement
    {
        public int ElementID { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; } = "";
        public string Type { get; set; }
        public string Stereotype { get; set; } = "";
        public int PackageID { get; set; }
        public Collection Elements { get; }
        public Collection Attributes { get; } = new Collection((n, t) => new Attribute { Name = n });
        public Collection TaggedValues { get; } = new Collection((n, v) => new TaggedValue { Name = n, Value = v });
        /// <summary>
        /// TaggedValuesEx is the very same collection as TaggedValues here, while EA's
        /// TaggedValuesEx also lists the tagged values that an element inherits from its parents.
        /// </summary>
        public Collection TaggedValuesEx => TaggedValues;
        public Collection Connectors { get; }

        internal Element(Repository repository, string name, string type, int packageId)
        {
            ElementID = repository.NextId();
            Name = name;
            Type = type;
            PackageID = packageId;
            Elements = new Collection((n, t) => new Element(repository, n, t, PackageID));
            // Connectors.AddNew drops its name argument here and fills in only the type and the
            // client; EA's connector keeps that name as its Name.
            Connectors = new Collection((n, t) => new Connector { Type = t, ClientID = ElementID });
        }

        public bool Update() => true;
    }

    public class Diagram
    {
        public int DiagramID { get; set; }
        public string DiagramGUID { get; set; } = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
        public string Name { get; set; }
        public string Type { get; set; }
        public int PackageID { get; set; }
        public Collection DiagramObjects { get; } = new Collection((position, t) => new DiagramObject(position));

        internal Diagram(Repository repository, string name, string type, int packageId)
        {
            DiagramID = repository.NextId();
            Name = name;
            Type = type;
            PackageID = packageId;
        }

        public bool Update() => true;
    }

    public class DiagramObject
    {
        public int ElementID { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        // The position comes as "l=30;r=130;t=30;b=100;".
        internal DiagramObject(string position)
        {
            var values = new Dictionary<string, int>();
            foreach (var part in (position ?? "").Split(';').Where(p => p.Contains("=")))
                values[part.Split('=')[0].Trim()] = int.Parse(part.Split('=')[1]);
            values.TryGetValue("l", out var l); values.TryGetValue("r", out var r);
            values.TryGetValue("t", out var t); values.TryGetValue("b", out var b);
            left = l; right = r; top = t; bottom = b;
        }

        public bool Update() => true;
    }

    public class Connector
    {
        public string Type { get; set; }
        public string Stereotype { get; set; } = "";
        public int ClientID { get; set; }
        public int SupplierID { get; set; }

        public bool Update() => true;
    }

    public class TaggedValue
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public bool Update() => true;
    }

    public class Attribute
    {
        public string Name { get; set; }
        public string Alias { get; set; } = "";
        public string Default { get; set; } = "";
    }
}
