using System.Runtime.InteropServices;

namespace Reporter
{
    /// <summary>
    /// One column of a template's data source, as GetDataFields returns it: _type is the column's
    /// data type and bindable control.
    /// </summary>
    [ComVisible(true)]
    [Guid("55A555DD-92D2-4594-80D7-7948D1FBFD41")]
    public struct DataField
    {
        public string _name;
        public string _type;
        public int _index;
    }
}
