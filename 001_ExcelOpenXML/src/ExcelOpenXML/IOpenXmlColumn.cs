/*
 * COM-visible column descriptor exposing its name and an integer column type that can be changed.
 */
using System.Runtime.InteropServices;

namespace ExcelOpenXML
{
    [Guid("327512C7-6CE3-4CB8-8D9A-9A43385335BF")]
    [ComVisible(true)]
    public interface IOpenXmlColumn
    {
        string GetName();
        int GetColumnType();
        void SetColumnType(int type);
    }
}
