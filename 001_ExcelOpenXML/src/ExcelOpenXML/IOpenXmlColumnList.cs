/*
 * COM-visible indexed list of column descriptors, the result type of GetColumnInfo, read by
 * zero-based index.
 */
using System;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    [Guid("DDA81AF5-5BE3-47A1-9DF1-0F47307F9F01")]
    [ComVisible(true)]
    public interface IOpenXmlColumnList
    {
        IOpenXmlColumn GetByIndex(int zeroBasedIndex);
        int GetCount();
    }
}
