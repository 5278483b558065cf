/*
 * COM-visible indexed list of cells, read by zero-based index below GetCount().
 */
using System;
using System.Runtime.InteropServices;

namespace ExcelOpenXML
{
    [Guid("96773318-FAE9-480D-8B55-7EF7536EDABF")]
    [ComVisible(true)]
    public interface IOpenXmlCellList
    {
        IOpenXmlCell GetByIndex(int zeroBasedIndex);
        int GetCount();
    }
}
