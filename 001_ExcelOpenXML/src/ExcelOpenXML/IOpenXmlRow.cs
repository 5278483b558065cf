/*
 * COM-visible row contract linked to its worksheet through Parent. SetDocument supplies the owning
 * document, and cells can be listed, added under a column name, or added without one.
 */
using System;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    [Guid("D5EDF89A-4A7E-4079-B479-E9516BC37D11")]
    [ComVisible(true)]
    public interface IOpenXmlRow
    {
        IOpenXmlWorksheet Parent { get; set; }
        IOpenXmlCellList GetCells();
        void SetDocument(IOpenXmlDocument doc);
        IOpenXmlCell AddCell(string sColumnName, bool bHeader=false);
        IOpenXmlCell AddNewCell();
    }
}
