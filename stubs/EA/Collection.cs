// Stand-in for EA's Collection (EA's interop assembly is not to be had here): the members that
// the add-in calls. AddNew makes the owner's kind of object; GetByName gives null when absent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EA
{
    public class Collection : IEnumerable
    {
        internal readonly List<object> Items = new List<object>();
        private readonly Func<string, string, object> _create;

        internal Collection(Func<string, string, object> create)
        {
            _create = create;
        }

        public short Count => (short)Items.Count;

        public dynamic AddNew(string name, string type)
        {
            var item = _create(name, type);
            Items.Add(item);
            return item;
        }

        public dynamic GetByName(string name) => Items.FirstOrDefault(i => ((dynamic)i).Name == name);

        public dynamic GetAt(short index) => Items[index];

        public void DeleteAt(short index, bool refresh) => Items.RemoveAt(index);

        public void Refresh() { }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}
