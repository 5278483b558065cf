// Stand-in for the FastReport .NET engine's object tree (Base, ObjectCollection, ReportInfo):
// only the members the Reporter library calls, plus the child list the stand-in itself uses.
using System.Collections.Generic;

namespace FastReport
{
    public class Base
    {
        internal List<Base> Items = new List<Base>();

        public string Name { get; set; }

        public void AddChild(Base child)
        {
            Items.Add(child);
        }

        public void RemoveChild(Base child)
        {
            Items.Remove(child);
        }

        public void GetChildObjects(ObjectCollection list)
        {
            list.AddRange(Items);
        }

        internal IEnumerable<Base> AllObjects()
        {
            foreach (Base item in Items)
            {
                yield return item;
                foreach (Base child in item.AllObjects())
                    yield return child;
            }
        }
    }

    public class ObjectCollection : List<Base>
    {
    }

    public class ReportInfo : Base
    {
        public string Description { get; set; }
    }
}
