using System.Runtime.InteropServices;

namespace Reporter
{
    /// <summary>
    /// One string parameter of a template, as GetTemlateParameters returns it.
    /// </summary>
    [ComVisible(true)]
    [Guid("FA2A40FF-71DA-4EBC-937B-87D46792BE36")]
    public struct Parameter
    {
        public string _name;
        public string _description;
        public string _value;
    }
}
