/*
 * COM-visible contract for a workbook: open or create a file, list sheets, read column info and
 * rows, and manage the shared string table. It also tests style indexes for date or currency
 * formats, adds worksheets and saves. Worksheet and Document expose the underlying Open XML SDK
 * objects directly to callers.
 */
using DocumentFormat.OpenXml.Packaging;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    [Guid("27D7FD4C-6748-4FA2-8B65-AD96D44C7D60")]
    [ComVisible(true)]
    public interface IOpenXmlDocument
    {
        bool Open(string filePath, out string error);
        bool Create(string filePath);
        IOpenXmlSheetList GetSheetList();
        IOpenXmlColumnList GetColumnInfo(bool bInFirstDataRow);
        IOpenXmlRowlList GetRows();
        string GetSharedString(int index);
        void SetSheetName(string sheetName);
        bool IsDate(uint styleIndex);
        bool IsCurrency(uint styleIndex);
        bool Save(out string error);
        IOpenXmlWorksheet AddWorksheet(string name, bool bHideGridLines=false);
        Worksheet Worksheet { get; }
        SpreadsheetDocument Document { get; }
        bool AddSharedString(string stringItem, bool bSave);
        int IndexOfSharedString(string stringItem);
    }
}
