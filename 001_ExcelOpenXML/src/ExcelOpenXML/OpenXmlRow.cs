using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    /// <summary>
    /// A worksheet row. Rows made by AddRow take new cells; rows read through GetRows give their
    /// cells' text and type codes.
    /// </summary>
    internal class OpenXmlRow : IOpenXmlRow
    {
        private readonly Row _row;
        private OpenXmlDocument _document;

        public OpenXmlRow(Row row)
        {
            _row = row;
        }

        public IOpenXmlWorksheet Parent { get; set; }

        public void SetDocument(IOpenXmlDocument doc)
        {
            _document = (OpenXmlDocument)doc;
        }

        /// <summary>
        /// Needs the document of an opened file. Gives one cell per column up to the last stored
        /// one, blanks filling the gaps, with the type codes of GetColumnInfo: 0 text, 1 boolean,
        /// 2 number, 3 date and 4 currency. Shared strings come back as their text.
        /// </summary>
        public IOpenXmlCellList GetCells()
        {
            OpenXmlCellList list = new OpenXmlCellList();
            IEnumerator<Cell> enumerator = _document.GetExcelCellEnumerator(_row);

            while (enumerator.MoveNext())
            {
                Cell cell = enumerator.Current;
                string text = cell.InnerText ?? "";
                int type = 0;

                if (cell.DataType != null && cell.DataType.Value != CellValues.Number)
                {
                    if (cell.DataType.Value == CellValues.SharedString)
                    {
                        text = _document.GetSharedString(int.Parse(text));
                    }
                    else if (cell.DataType.Value == CellValues.Boolean)
                    {
                        type = 1;
                    }
                }
                else
                {
                    // Numbers: the style's number format tells date and currency apart.
                    uint styleIndex = cell.StyleIndex != null ? cell.StyleIndex.Value : 0;
                    type = _document.IsDate(styleIndex) ? 3 : _document.IsCurrency(styleIndex) ? 4 : 2;
                }

                OpenXmlCell openXmlCell = new OpenXmlCell(text, type, cell);
                openXmlCell.Parent = this;
                list.AddCell(openXmlCell);
            }

            return list;
        }

        /// <summary>
        /// Appends a cell in the sheet column sColumnName, so "B" in row 3 gives "B3". Cells must
        /// be added in column order. bHeader writes the heading given to AddColumn for that
        /// column into the cell, as a shared string.
        /// </summary>
        public IOpenXmlCell AddCell(string sColumnName, bool bHeader = false)
        {
            Cell cell = new Cell() { CellReference = sColumnName + _row.RowIndex.Value };
            _row.Append(cell);

            OpenXmlCell openXmlCell = new OpenXmlCell(cell);
            openXmlCell.Parent = this;

            IOpenXmlColumn column;
            if (bHeader && Parent.ColumnMapping().TryGetValue(sColumnName, out column))
            {
                openXmlCell.SetStringValue(column.GetName(), true);
            }

            return openXmlCell;
        }

        /// <summary>
        /// Appends a cell in the column after the row's last cell, column A in an empty row.
        /// </summary>
        public IOpenXmlCell AddNewCell()
        {
            Cell last = _row.Elements<Cell>().LastOrDefault();
            uint column = last == null ? 1 : OpenXmlWorksheet.ColumnNumber(last.CellReference.Value) + 1;

            return AddCell(OpenXmlDocument.ColumnNameFromIndex(column));
        }
    }
}
