using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Globalization;
using System.Drawing;
using Font = System.Drawing.Font;
using Alignment = DocumentFormat.OpenXml.Spreadsheet.Alignment;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;

namespace OpenXmlExcel
{
    /// <summary>
    /// An instance starts with only a name; the methods read ws and workbookPart without null
    /// checks, so both must be assigned before any cell, merge or style call.
    /// </summary>
    public class ExcelWorkSheet
    {
        /// <summary>
        /// Column letters for 1-based column numbers; GetCellRef combines two of them for columns
        /// past Z.
        /// </summary>
        private static string[] headerColumns = new string[26]{ "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M" , "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        /// <summary>
        /// Set once by the constructor; only this class can change it.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Ids for custom number formats start at 164 because lower ids are the built-in formats.
        /// Each call to CreateCustomNumberFormat takes the next id. FindNumberFormat moves the
        /// counter past every id already in the stylesheet, which all worksheets of the workbook share.
        /// </summary>
        uint iExcelIndex = 164;

        /// <summary>
        /// The worksheet element whose SheetData and MergeCells the cell and merge methods edit.
        /// </summary>
        internal DocumentFormat.OpenXml.Spreadsheet.Worksheet ws { get; set; }
        internal SpreadsheetDocument document { get; set; }
        internal Workbook workbook { get; set; }
        /// <summary>
        /// Source of the stylesheet (fonts, fills, borders, number formats, cell formats) and of
        /// the shared string table used by the style and read methods.
        /// </summary>
        internal WorkbookPart workbookPart { get; set; }

        public ExcelWorkSheet(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Turns a 1-based row and column into an A1-style reference. Up to 26 the column is one
        /// letter; above that, a quotient and a remainder shifted into 1..26 give two letters, so
        /// column 28 gives multiplier 1 and remainder 2, "AB". Two letters reach up to column 702,
        /// "ZZ".
        /// </summary>
        private static string GetCellRef(int row_id, int column_id)
        {
            if (headerColumns.Length < column_id)
            {
                // Subtracting one before dividing keeps multiples of 26 on the lower letter:
                // column 52 gives multiplier 1 and remainder 26, "AZ", not "B" with a remainder of
                // 0.
                int multipliter = (column_id - 1) / headerColumns.Length;
                int remainder = (column_id - 1) % headerColumns.Length + 1;

                return headerColumns[multipliter - 1] + headerColumns[remainder - 1] + row_id.ToString();
            }
            else
            {
                return headerColumns[column_id - 1] + row_id.ToString();
            }
        }

        /// <summary>
        /// Get the Merged cells within the worksheet
        /// </summary>
        /// <returns></returns>
        public MergeCells GetMergedCells()
        {
            // First throws InvalidOperationException when the sheet has no mergeCells element, so
            // at least one merge must exist beforehand; AppendMergeCells creates the element.
            return this.ws.Elements<MergeCells>().First();
        }

        /// <summary>
        /// Get the total row count in current worksheet
        /// </summary>
        /// <returns></returns>
        public int GetMaxRow()
        {
            // Counts Row elements, not the highest row number: a sheet holding only rows 1 and 5
            // gives 2, and a row without cells still counts.
            return this.ws.GetFirstChild<SheetData>().Elements<Row>().Count();
        }

        /// <summary>
        /// Get the maximum column count within the worksheet
        /// </summary>
        /// <returns></returns>
        public int GetMaxCols()
        {
            SheetData data = this.ws.GetFirstChild<SheetData>();
            int max_cells_per_row = 0;
            // Counts Cell elements per row rather than reading column letters, so a row holding
            // only A1 and D1 counts 2; with no rows the result is 0.
            foreach (Row row in data.Elements<Row>())
            {
                if (row.Elements<Cell>().Count() > max_cells_per_row)
                {
                    max_cells_per_row = row.Elements<Cell>().Count();
                }
            }

            return max_cells_per_row;
        }

        /// <summary>
        /// Merge the cells between two positions, unless the range is already merged
        /// </summary>
        /// <param name="r1"></param>
        /// <param name="c1"></param>
        /// <param name="r2"></param>
        /// <param name="c2"></param>
        public void AppendMergeCells(int r1, int c1, int r2, int c2)
        {
            // A single cell is not a range, so nothing is merged.
            if (r1 == r2 && c1 == c2)
                return;

            // For example (1, 1, 2, 3) gives "A1:C2"; the corners are used in the given order, not
            // sorted.
            string mergesref = ExcelWorkSheet.GetCellRef(r1, c1) + ":" + ExcelWorkSheet.GetCellRef(r2, c2);

            MergeCells mergeCells = this.ws.GetFirstChild<MergeCells>();
            // The first merge creates the mergeCells element where the schema places it.
            if (mergeCells == null)
            {
                MergeCells newMergeCells = new MergeCells();
                newMergeCells.Append(new MergeCell() { Reference = mergesref });
                this.ws.AddChild(newMergeCells);
                return;
            }

            // Only identical reference text counts as already merged; an overlapping range with
            // other text, or the same range written with its corners swapped, is appended as a new
            // entry.
            var existing = mergeCells.ChildElements.Cast<MergeCell>().ToArray().Where(m => (string)m.Reference == mergesref).FirstOrDefault();
            if (existing == null)
            {
                mergeCells.Append(new MergeCell() { Reference = mergesref });
            }
        }

        /// <summary>
        /// Create Text Type Cell
        /// </summary>
        /// <param name="text"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        private Cell CreateTextCell(string text, string address, CellProperty cp = null)
        {
            Cell cell = new Cell();
            cell.StyleIndex = this.CheckStyle(cp, true);
            // The text is stored inline in the cell, not in the shared string table, so writing
            // needs no SharedStringTablePart.
            cell.DataType = CellValues.InlineString;
            cell.CellReference = address;

            InlineString inlineString = new InlineString();
            Text t = new Text();
            t.Text = text;

            inlineString.AppendChild(t);
            cell.AppendChild(inlineString);

            return cell;
        }

        private Cell CreateNumberCell(double value, string address, CellProperty cp = null)
        {
            Cell cell = new Cell();

            if (cp == null)
                cp = new CellProperty();

            // Built-in number format 2 is used for doubles unless the caller chose a format. The
            // caller's CellProperty gets its own format back afterwards.
            UInt32Value callerFormatId = cp.NumberFormatId;
            if (cp.NumberFormatId == null)
            {
                cp.NumberFormatId = 2;
            }

            cell.StyleIndex = CheckStyle(cp, true);
            cp.NumberFormatId = callerFormatId;

            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
            cell.CellReference = address;

            // ToString follows the current culture, so where the decimal separator is a comma
            // 1234.5 becomes "1234,5"; the Replace turns it back into "1234.5", the point form the
            // spreadsheet XML uses.
            cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(
                value.ToString().Replace(",", ".")
                );

            return cell;
        }

        /// <summary>
        /// Stores an int as a Number cell with built-in format 1 unless the CellProperty names one;
        /// uint values come through the Convert.ToInt32 in CreateCell, which throws
        /// OverflowException above int.MaxValue.
        /// </summary>
        private Cell CreateIntCell(int value, string address, CellProperty cp = null)
        {
            Cell cell = new Cell();

            if (cp == null)
                cp = new CellProperty();

            // Restoring the caller's NumberFormatId below means a CellProperty reused across cells
            // of different types keeps its null and picks up each type's default anew.
            UInt32Value callerFormatId = cp.NumberFormatId;
            if (cp.NumberFormatId == null)
            {
                cp.NumberFormatId = 1;
            }

            cell.StyleIndex = this.CheckStyle(cp, true);
            cp.NumberFormatId = callerFormatId;

            cell.DataType = new EnumValue<CellValues>(CellValues.Number);
            cell.CellReference = address;

            // Integer text has no decimal separator, so the Replace has nothing to change here.
            cell.CellValue = new CellValue(value.ToString().Replace(",", "."));

            return cell;
        }

        /// <summary>
        /// Create Date Cell
        /// </summary>
        /// <param name="DT"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        private Cell CreateDateCell(DateTime DT, string address, CellProperty cp = null)
        {

            Cell cell = new Cell();

            if (cp == null)
                cp = new CellProperty();

            UInt32Value callerFormatId = cp.NumberFormatId;
            if (cp.NumberFormatId == null)
            {
                // Built-in format 14 shows the stored serial number as a date.
                cp.NumberFormatId = 14;
            }

            cell.StyleIndex = this.CheckStyle(cp, true);
            cp.NumberFormatId = callerFormatId;

            // No DataType is set, so the cell is numeric and holds the date as a serial number;
            // CellValues.Date is not written here.
            cell.CellReference = address;
            // ToOADate gives whole days in the integer part and the time of day as a fraction, so
            // noon adds 0.5; the en-US culture keeps a point as the decimal separator.
            cell.CellValue = new CellValue(DT.ToOADate().ToString(new CultureInfo("en-US")));

            return cell;
        }

        /// <summary>
        /// Rebuilds a CellProperty from the cell's style so it can be passed to
        /// InsertCellInWorksheet again. cell.StyleIndex is read without a null check, so the cell
        /// must carry one; it picks the CellFormat by position, whose font and fill ids then pick
        /// entries of those lists by position too.
        /// </summary>
        public CellProperty GetCellProperty(Cell cell)
        {
            CellProperty myCellProperty = new CellProperty();

            var cf = this.workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Cast<CellFormat>().ElementAt((int)cell.StyleIndex.Value);

            if (cf.FontId != null)
            {
                var font = this.workbookPart.WorkbookStylesPart.Stylesheet.Fonts.Cast<DocumentFormat.OpenXml.Spreadsheet.Font>().ElementAt((int)cf.FontId.Value);

                // The font becomes a System.Drawing.Font of the stored name and point size with
                // regular style; the stored bold, italic, underline and strike flags are not
                // carried over.
                float size = (float)font.FontSize.Val.Value;

                myCellProperty.Font = new System.Drawing.Font(font.FontName.Val.Value, size);
                // This is the stylesheet's own color element, not a copy; MakeFont later reads
                // only its Rgb.
                myCellProperty.CellColor = font.Color;
            }

            if (cf.FillId != null)
            {
                var BackFill = this.workbookPart.WorkbookStylesPart.Stylesheet.Fills.Cast<Fill>().ElementAt((int)cf.FillId.Value);

                if (BackFill.PatternFill.ForegroundColor != null)
                {
                    // Only the RGB of the pattern's foreground color is kept, which GenerateFill
                    // later uses as a solid fill color.
                    myCellProperty.CellBackgroundColor = new Color() { Rgb = BackFill.PatternFill.ForegroundColor.Rgb };
                }
            }

            if (cf.Alignment != null)
            {
                // This is the stylesheet's alignment element itself, so changing it on the
                // returned property also changes that cell format.
                myCellProperty.alignment = cf.Alignment;
            }

            if (cf.NumberFormatId != null)
            {
                myCellProperty.NumberFormatId = cf.NumberFormatId;
                // Only custom ids have a format code to copy; when no entry carries the id,
                // CustomNumberFormat stays unset.
                if (myCellProperty.NumberFormatId >= 164)
                {
                    var numFormat = this.workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats.Cast<NumberingFormat>().Where(m => m.NumberFormatId == myCellProperty.NumberFormatId.Value).FirstOrDefault();

                    if (numFormat != null)
                        myCellProperty.CustomNumberFormat = numFormat.FormatCode;
                }
            }

            return myCellProperty;
        }

        /// <summary>
        /// Get Cell By row index and column address
        /// </summary>
        /// <param name="row_id"></param>
        /// <param name="column_id"></param>
        /// <returns></returns>
        public Cell GetCell(int row_id, int column_id)
        {
            return this.GetCell(ExcelWorkSheet.GetCellRef(row_id, column_id));
        }

        /// <summary>
        /// Get cell By address name
        /// </summary>
        /// <param name="addressName"></param>
        /// <returns></returns>
        public Cell GetCell(string addressName)
        {
            SheetData SheetData = this.ws.GetFirstChild<SheetData>();
            // The row number comes from the digits of the address, so "C12" gives 12.
            UInt32 rowIndex = this.GetRowIndex(addressName);

            // Reading adds no row: a missing row has no cell.
            Row row = SheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).FirstOrDefault();

            // The ?. makes a missing row end in a null result instead of an exception.
            Cell CurCell = row?.Elements<Cell>().Where(c => c.CellReference.Value == addressName).FirstOrDefault();
            if (CurCell != null)
            {
                // A copy is returned, so the value rewrites below, and any change the caller
                // makes, leave the sheet untouched.
                var cell = (Cell)CurCell.Clone();

                // A shared string cell stores an index into the workbook's table; the copy gets
                // the text at that index in its place.
                if (CurCell.DataType != null && CurCell.DataType == CellValues.SharedString)
                {
                    String sid = CurCell.CellValue.Text;
                    cell.CellValue.Text = GetSharedString(Convert.ToInt32(sid));
                }

                if (CurCell.DataType != null && CurCell.DataType == CellValues.InlineString)
                {
                    // Inline text is moved into a CellValue so callers can read text cells from
                    // CellValue.Text, the same way as numbers.
                    cell.CellValue = new CellValue(CurCell.InlineString.Text.Text);
                }

                // Only cells typed as Date are converted; CreateDateCell writes numeric cells, so
                // those come back as the raw serial number.
                if (CurCell.DataType != null && CurCell.DataType == CellValues.Date)
                {
                    double d = Convert.ToDouble(CurCell.CellValue.Text);
                    long i = Convert.ToInt64(d);
                    DateTime dt = DateTime.FromOADate(d);
                    // A whole serial is shown as a date only; a fraction adds the time after a
                    // colon, both in the current culture's short forms.
                    if (i != d)
                    {
                        cell.CellValue.Text = dt.ToShortDateString() + ":" + dt.ToShortTimeString();
                    }
                    else
                    {
                        cell.CellValue.Text = dt.ToShortDateString();
                    }
                }

                return cell;
            }

            return null;
        }

        /// <summary>
        /// get shared string by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetSharedString(int index)
        {
            // The index counts items in table order; ElementAt throws ArgumentOutOfRangeException
            // when it is past the end of the table.
            SharedStringItem ssi = this.workbookPart.SharedStringTablePart.SharedStringTable.ChildElements.Cast<SharedStringItem>().ElementAt(index);

            if (ssi.Text != null)
            {
                return ssi.Text.Text;
            }
            else
            {
                // Rich text stored as runs has no single Text child, so the item's inner XML is
                // returned as it is, markup included.
                return ssi.InnerXml;
            }
        }

        /// <summary>
        /// Insert cell in worksheet.
        /// </summary>
        /// <param name="row_id"></param>
        /// <param name="column_id"></param>
        /// <param name="value"></param>
        public Cell InsertCellInWorksheet(int row_id, int column_id, Object value, CellProperty cp = null)
        {
            return this.InsertCellInWorksheet(ExcelWorkSheet.GetCellRef(row_id, column_id), value, cp);
        }

        /// <summary>
        /// Insert Cell in worksheet.
        /// </summary>
        /// <param name="addressName"></param>
        /// <returns></returns>
        public Cell InsertCellInWorksheet(string addressName, Object value, CellProperty cp = null)
        {
            Cell cell = null;
            SheetData SheetData = this.ws.GetFirstChild<SheetData>();

            UInt32 rowIndex = this.GetRowIndex(addressName);

            // GetRow inserts the row when it is missing, so a write always has a row to hold the
            // cell.
            Row row = this.GetRow(SheetData, rowIndex);

            // Cells are matched by exact reference text, so the address must be written in upper
            // case, as GetCellRef produces it.
            Cell refCell = row.Elements<Cell>().Where(c => c.CellReference.Value == addressName).FirstOrDefault();

            // An existing cell keeps its style; only the value text is replaced, and new text is
            // stored in the value itself, not in a shared or inline string. A null value leaves
            // the cell unchanged.
            if (refCell != null)
            {
                if (value != null)
                {
                    // The value's ToString follows the current culture with no comma replaced,
                    // unlike CreateNumberCell, and a non-string value keeps the cell's earlier
                    // DataType.
                    refCell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(value.ToString());
                    if (value is string)
                    {
                        refCell.InlineString = null;
                        refCell.DataType = CellValues.String;
                    }
                }
                // The live cell is returned, not a copy, so changes made by the caller go into the
                // sheet.
                cell = refCell;

            }
            else
            {
                cell = this.CreateCell(row, addressName, value, cp);
            }

            return cell;
        }

        /// <summary>
        /// CreateCell
        /// </summary>
        /// <param name="row"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        private Cell CreateCell(Row row, string address, Object value, CellProperty cp = null)
        {
            // Example: inserting "C1" into a row holding A1 and AA1 passes A1 (shorter) and stops
            // at AA1 (longer), so the new cell goes before AA1.
            Cell newCell = null;
            // The first cell of a later column: same row number, so a longer or greater reference.
            Cell refCell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value.Length > address.Length
                || c.CellReference.Value.Length == address.Length && string.CompareOrdinal(c.CellReference.Value, address) > 0);

            // Types are matched exactly, so only string, double, decimal, int, uint and DateTime
            // get a value; null or any other type, such as long, float or bool, ends in the empty
            // cell below, with no value and no style.
            if (value?.GetType() == typeof(string))
            {
                newCell = CreateTextCell((string)value, address, cp);
            }

            if (value?.GetType() == typeof(double) || value?.GetType() == typeof(decimal))
            {
                newCell = CreateNumberCell(Convert.ToDouble(value), address, cp);
            }

            if (value?.GetType() == typeof(int) || value?.GetType() == typeof(uint))
            {
                newCell = CreateIntCell(Convert.ToInt32(value), address, cp);
            }

            if (value?.GetType() == typeof(DateTime))
            {
                newCell = this.CreateDateCell((DateTime)value, address, cp);
            }

            if (newCell == null)
            {
                newCell = new Cell();
                newCell.CellReference = address;
            }

            // Without a later cell, refCell is null and the new cell ends the row.
            row.InsertBefore(newCell, refCell);
            return newCell;
        }

        /// <summary>
        /// Return the row by row index.
        /// Create one if not exist
        /// </summary>
        /// <param name="wsData"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private Row GetRow(SheetData wsData, UInt32 rowIndex)
        {
            var row = wsData.Elements<Row>().Where(r => r.RowIndex == rowIndex).FirstOrDefault();
            if (row == null)
            {
                row = new Row();
                row.RowIndex = rowIndex;
                // Putting the new row before the first row with a higher index, or at the end when
                // no index is higher, keeps SheetData in ascending row order.
                wsData.InsertBefore(row, wsData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value > rowIndex));
            }

            return row;
        }

        /// <summary>
        /// Returns the number that starts at the first digit and runs to the end, so "AB12" gives
        /// 12. If that tail does not parse, the scan goes on to later digits, and an address with
        /// no digits gives 0.
        /// </summary>
        private UInt32 GetRowIndex(string address)
        {
            uint rowIndex;
            UInt32 RowNumber = 0;
            for (int i = 0; i < address.Length; i++)
            {

                if (uint.TryParse(address.Substring(i, 1), out rowIndex))
                {

                    if (uint.TryParse(address.Substring(i, address.Length - i), out rowIndex))
                    {
                        RowNumber = rowIndex;
                        break;
                    }
                }
            }

            return RowNumber;
        }

        /// <summary>
        /// Returns the index of a CellFormat whose number format, font, fill, border and alignment
        /// all match the property, appending one when none does and AppendIfNonExist is set; a null
        /// property gives 0.
        /// </summary>
        private UInt32Value CheckStyle(CellProperty CellProperty, bool AppendIfNonExist = true)
        {
            int CheckConditionCount = 5;
            if (CellProperty == null)
                return 0;

            // These lookups never append, so a value that is not yet in the stylesheet comes back
            // as count + 1 (or the next custom id, 0 or null). No existing format can hold that id, so the search
            // falls through to MakeCellFormat, which appends the pieces.
            UInt32Value NumberFormatId = this.FindNumberFormat(CellProperty, AppendIfNonExist: false);
            UInt32Value FontId = this.FindFontByAttribute(CellProperty, AppendIfNonExist: false);
            UInt32Value FillId = this.FindFills(CellProperty, false);

            UInt32Value BorderId = this.FindBorders(CellProperty, AppendIfNonExist: false);

            var CellFormats = this.workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ChildElements.Cast<OpenXmlElement>();
            UInt32Value i = 0;

            foreach (CellFormat Format in CellFormats)
            {
                int ConformCount = 0;

                if (Format.NumberFormatId.Value == NumberFormatId.Value)
                {
                    ConformCount++;
                }

                // A format without a FontId or FillId never matches on that part, even when the
                // looked-up id is 0.
                if (Format.FontId != null && Format.FontId.Value == FontId.Value)
                {
                    ConformCount++;
                }

                if (Format.FillId != null && Format.FillId.Value == FillId.Value)
                {
                    ConformCount++;
                }

                // Borders use a null-aware compare: with no BorderColor FindBorders returns null,
                // which matches only formats without a BorderId.
                if (this.CompareUInt32Value(Format.BorderId, BorderId))
                {
                    ConformCount++;
                }

                if (this.CompareAligment(Format.Alignment, CellProperty.alignment))
                {
                    ConformCount++;
                }

                // All five parts must match; four out of five counts as no match.
                if (ConformCount == CheckConditionCount)
                {
                    return i;
                }


                // i is the position in CellFormats, which is the value a cell's StyleIndex refers
                // to.
                i++;
            }

            if (AppendIfNonExist)
            {
                // MakeCellFormat appends any missing font, fill, border or number format first, so
                // the new format's ids point at entries that exist; the format itself goes last,
                // at count - 1.
                this.workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Append(this.MakeCellFormat(CellProperty));
                return UInt32Value.FromUInt32((uint)(this.workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Count() - 1));
            }

            return 0;
        }

        /// <summary>
        /// Two alignments are equal when both are absent, or when wrap text, vertical, horizontal
        /// and shrink-to-fit are each absent on both or equal on both; other attributes such as
        /// indent or rotation are not compared.
        /// </summary>
        private Boolean CompareAligment(Alignment alignment1, Alignment alignment2)
        {
            if (alignment1 == null && alignment2 == null)
                return true;

            if (alignment1 == null || alignment2 == null)
                return false;

            int conformCount = 0;
            if (alignment1.WrapText == null && alignment2.WrapText == null)
                conformCount++;
            else if (alignment1.WrapText != null && alignment2.WrapText != null && alignment1.WrapText.Value == alignment2.WrapText.Value)
                conformCount++;

            if (alignment1.Vertical == null && alignment2.Vertical == null)
                conformCount++;
            else if (alignment1.Vertical != null && alignment2.Vertical != null && alignment1.Vertical.Value == alignment2.Vertical.Value)
                conformCount++;

            if (alignment1.Horizontal == null && alignment2.Horizontal == null)
                conformCount++;
            else if (alignment1.Horizontal != null && alignment2.Horizontal != null && alignment1.Horizontal.Value == alignment2.Horizontal.Value)
                conformCount++;

            if (alignment1.ShrinkToFit == null && alignment2.ShrinkToFit == null)
                conformCount++;
            else if (alignment1.ShrinkToFit != null && alignment2.ShrinkToFit != null && alignment1.ShrinkToFit.Value == alignment2.ShrinkToFit.Value)
                conformCount++;

            if (conformCount == 4)
                return true;

            return false;
        }

        /// <summary>
        /// Builds a CellFormat for the property, calling each Find method with AppendIfNonExist
        /// set, so missing pieces are added to the stylesheet and their new indexes are used.
        /// </summary>
        private CellFormat MakeCellFormat(CellProperty CellProperty)
        {
            UInt32Value NumberFormatId = this.FindNumberFormat(CellProperty, AppendIfNonExist: true);

            var myFormat = new CellFormat { NumberFormatId = NumberFormatId };
            myFormat.FontId = this.FindFontByAttribute(CellProperty, AppendIfNonExist: true);
            // Index 0 is the stylesheet's first font, so only another index sets ApplyFont; fills
            // follow the same rule.
            if (myFormat.FontId != 0)
            {
                myFormat.ApplyFont = true;
            }

            myFormat.ApplyNumberFormat = true;

            myFormat.FillId = this.FindFills(CellProperty, true);
            if (myFormat.FillId != 0)
            {
                myFormat.ApplyFill = true;
            }

            if (NumberFormatId != 0)
            {
                myFormat.ApplyNumberFormat = true;
            }

            // A copy, because the property's alignment may already belong to another format.
            myFormat.Alignment = (Alignment)CellProperty.alignment?.CloneNode(true);

            // Without a BorderColor no BorderId is written, which CompareUInt32Value later matches
            // against the null that FindBorders returns.
            if (CellProperty.BorderColor != null)
            {
                myFormat.BorderId = this.FindBorders(CellProperty, true);
                myFormat.ApplyBorder = true;
            }

            return myFormat;
        }

        /// <summary>
        /// Two missing values count as equal; a missing value never equals a present one.
        /// </summary>
        private Boolean CompareUInt32Value(UInt32Value a, UInt32Value b)
        {
            if (a == null && b == null)
                return true;

            if (a == null || b == null)
                return false;

            if (a.Value == b.Value)
                return true;

            return false;
        }

        /// <summary>
        /// Create a Border for current Cell
        /// </summary>
        /// <param name="BorderColor"></param>
        /// <returns></returns>
        private Border CreateBorderForCell(Color BorderColor)
        {
            // Each side gets its own clone of the color, because an OpenXML element can have only
            // one parent.
            Border border = new Border();

            LeftBorder leftBorder = new LeftBorder() { Style = BorderStyleValues.Thin, Color = (Color)BorderColor.Clone() };
            RightBorder rightBorder = new RightBorder() { Style = BorderStyleValues.Thin, Color = (Color)BorderColor.Clone() };

            TopBorder topBorder = new TopBorder() { Style = BorderStyleValues.Thin, Color = (Color)BorderColor.Clone() };
            BottomBorder bottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin, Color = (Color)BorderColor.Clone() };

            DiagonalBorder diagonalBorder = new DiagonalBorder();

            // Sides are appended in left, right, top, bottom, diagonal order, the sequence the
            // border schema requires; the empty diagonal has no style.
            border.Append(leftBorder);
            border.Append(rightBorder);
            border.Append(topBorder);
            border.Append(bottomBorder);
            border.Append(diagonalBorder);

            return border;
        }

        /// <summary>
        /// Finds a border by the RGB of its left side only; the other sides and the line styles are
        /// not compared. With no BorderColor it returns null, meaning no border.
        /// </summary>
        private UInt32Value FindBorders(CellProperty CellProperty, Boolean AppendIfNonExist)
        {
            if (CellProperty.BorderColor == null)
            {
                return null;
            }

            var borders = this.workbookPart.WorkbookStylesPart.Stylesheet.Borders.ChildElements.Cast<Border>();
            UInt32Value i = 0;

            foreach (Border myBorder in borders)
            {
                var myLeftBorder = myBorder.Descendants<LeftBorder>().FirstOrDefault();

                if (myLeftBorder == null || myLeftBorder.Color == null)
                {
                    i++;
                }
                else if (myLeftBorder.Color.Rgb.Value == CellProperty.BorderColor.Rgb.Value)
                {
                    return i;
                }
                else
                {
                    i++;
                }
            }

            if (AppendIfNonExist)
            {
                this.workbookPart.WorkbookStylesPart.Stylesheet.Borders.Append(this.CreateBorderForCell(CellProperty.BorderColor));
                return UInt32Value.FromUInt32((uint)(this.workbookPart.WorkbookStylesPart.Stylesheet.Borders.Count() - 1));
            }

            return (uint)borders.Count() + (UInt32Value)1;
        }

        /// <summary>
        /// Only builds the element; FindNumberFormat appends it to NumberingFormats.
        /// </summary>
        private NumberingFormat CreateCustomNumberFormat(string custom_format)
        {
            var fmt = new NumberingFormat
            {
                NumberFormatId = UInt32Value.FromUInt32(this.iExcelIndex++),
                FormatCode = StringValue.FromString(custom_format)
            };
            return fmt;
        }

        /// <summary>
        /// A null NumberFormatId means no number format and gives 0. A custom format is only
        /// considered when NumberFormatId is also set; the id's own value is then ignored and the
        /// format code decides.
        /// </summary>
        private UInt32Value FindNumberFormat(CellProperty CellProperty, Boolean AppendIfNonExist)
        {
            if (CellProperty.NumberFormatId == null)
            {
                return 0;
            }

            if (String.IsNullOrEmpty(CellProperty.CustomNumberFormat))
                return CellProperty.NumberFormatId;

            if (this.workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats == null)
            {
                this.workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats = new NumberingFormats();
            }

            var numberFormats = this.workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats.ChildElements.Cast<NumberingFormat>();
            // Example: with ids 164 and 170 present the counter becomes at least 171, so a new
            // format does not reuse an id; with no entries the counter keeps its value.
            this.iExcelIndex = Math.Max(this.iExcelIndex, numberFormats.Select(f => f.NumberFormatId.Value + 1).DefaultIfEmpty(0U).Max());

            UInt32Value i = 0;

            foreach (NumberingFormat numFormat in numberFormats)
            {
                if (numFormat.FormatCode == null)
                {
                    i++;
                }
                else if (numFormat.FormatCode.Value == CellProperty.CustomNumberFormat)
                {
                    return numFormat.NumberFormatId;
                }
                else
                {
                    i++;
                }
            }

            if (AppendIfNonExist)
            {
                NumberingFormat newNumberFormat = this.CreateCustomNumberFormat(CellProperty.CustomNumberFormat);
                this.workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats.Append(newNumberFormat);
                return newNumberFormat.NumberFormatId;
            }

            // The next custom id: count + 1 could be a built-in id that a format already uses.
            return this.iExcelIndex;
        }

        /// <summary>
        /// Builds a solid fill whose foreground color is the property's background RGB, or returns
        /// null when no background color is set.
        /// </summary>
        private Fill GenerateFill(CellProperty CellProperty)
        {
            if (CellProperty.CellBackgroundColor == null)
            {
                return null;
            }

            Fill fill = new Fill();

            PatternFill patternFill = new PatternFill() { PatternType = PatternValues.Solid };

            ForegroundColor foregroundColor = new ForegroundColor() { Rgb = CellProperty.CellBackgroundColor.Rgb };
            BackgroundColor backgroundColor = new BackgroundColor() { Indexed = 64U };
            patternFill.ForegroundColor = foregroundColor;
            patternFill.BackgroundColor = backgroundColor;
            fill.Append(patternFill);

            return fill;
        }

        /// <summary>
        /// Converts a System.Drawing color into a foreground color: ToHtml gives "#RRGGBB" for a
        /// color built by FromArgb, so the alpha byte is dropped, and the "#" is removed.
        /// </summary>
        private static ForegroundColor TranslateForeground(System.Drawing.Color fillColor)
        {
            ForegroundColor resColor = new ForegroundColor();
            resColor.Rgb = new HexBinaryValue()
            {
                Value =
        System.Drawing.ColorTranslator.ToHtml(
            System.Drawing.Color.FromArgb(
        fillColor.A,
        fillColor.R,
        fillColor.G,
        fillColor.B)).Replace("#", "")
            };
            return resColor;

        }

        /// <summary>
        /// Finds a fill by the RGB of its first foreground color; fills without one are skipped.
        /// With no background color it gives 0, the first fill.
        /// </summary>
        private UInt32Value FindFills(CellProperty CellProperty, bool AppendIfNonExist = true)
        {
            if (CellProperty.CellBackgroundColor == null)
            {
                return 0;
            }

            var fills = this.workbookPart.WorkbookStylesPart.Stylesheet.Fills.ChildElements.Cast<Fill>().ToArray();

            // i is the fill's position in the list, the value a CellFormat's FillId refers to.
            for (UInt32Value i = 0; i < fills.Count(); i++)
            {
                var myForegroundColor = fills[i].Descendants<ForegroundColor>().FirstOrDefault();
                if (myForegroundColor != null)
                {
                    if (myForegroundColor.Rgb.Value == CellProperty.CellBackgroundColor.Rgb.Value)
                    {
                        return i;
                    }
                }
            }

            if (AppendIfNonExist)
            {
                this.workbookPart.WorkbookStylesPart.Stylesheet.Fills.Append(this.GenerateFill(CellProperty));
                return UInt32Value.FromUInt32((uint)(this.workbookPart.WorkbookStylesPart.Stylesheet.Fills.Count() - 1));
            }

            return (uint)fills.Count() + (UInt32Value)1;
        }

        /// <summary>
        /// Turns the property's System.Drawing font into a stylesheet font: the style flags become
        /// empty Bold, Underline, Strike and Italic elements, the size is used as given, and a
        /// missing CellColor becomes theme color 1.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Font MakeFont(CellProperty CellProperty)
        {
            var OriFont = CellProperty.Font;

            var font = new DocumentFormat.OpenXml.Spreadsheet.Font();

            if (OriFont.Bold)
                font.Bold = new Bold();

            if (OriFont.Underline)
                font.Underline = new Underline();

            if (OriFont.Strikeout)
                font.Strike = new Strike();

            if (OriFont.Italic)
                font.Italic = new Italic();

            var fontSize = new FontSize { Val = OriFont.Size };

            if (CellProperty.CellColor == null)
            {
                font.Color = new Color { Theme = 1U };
            }
            else
            {
                font.Color = new Color { Rgb = CellProperty.CellColor.Rgb };
            }

            var fontName = new FontName { Val = OriFont.Name };
            // Every font built here gets these two values, and FindFontByAttribute does not
            // compare them.
            var fontFamilyNumbering = new FontFamilyNumbering { Val = 2 };
            var fontCharSet = new FontCharSet { Val = 204 };

            font.FontSize = fontSize;
            font.FontName = fontName;
            font.FontFamilyNumbering = fontFamilyNumbering;
            font.FontCharSet = fontCharSet;

            return font;
        }

        /// <summary>
        /// Find Fonts based on user-defined attributes
        /// </summary>
        /// <param name="cellProperty"></param>
        private UInt32Value FindFontByAttribute(CellProperty cellProperty, bool AppendIfNonExist = true)
        {
            // Compares seven attributes of the candidate built below with each stylesheet font:
            // name, size, bold, italic, underline, strike and RGB color.
            var fonts = this.workbookPart.WorkbookStylesPart.Stylesheet.Fonts.ChildElements.Cast<DocumentFormat.OpenXml.Spreadsheet.Font>();

            var font = MakeFont(cellProperty);

            UInt32Value fontIndex = 0;
            foreach (DocumentFormat.OpenXml.Spreadsheet.Font iteratingFont in fonts)
            {
                int ConformCount = 0;

                if (font.FontName.Val.Value.ToString() == iteratingFont.FontName.Val.Value.ToString())
                {
                    ConformCount++;
                }

                if (font.FontSize.Val.Value == iteratingFont.FontSize.Val.Value)
                {
                    ConformCount++;
                }

                if ((font.Bold != null) == (iteratingFont.Bold != null))
                {
                    ConformCount++;
                }

                if ((font.Italic != null) == (iteratingFont.Italic != null))
                {
                    ConformCount++;
                }

                if ((font.Underline != null) == (iteratingFont.Underline != null))
                {
                    ConformCount++;
                }

                if ((font.Strike != null) == (iteratingFont.Strike != null))
                {
                    ConformCount++;
                }

                // Fonts with theme colors have no Rgb, so any two of them match on color whatever
                // their theme.
                if (font.Color.Rgb == null && iteratingFont.Color.Rgb == null)
                {
                    ConformCount++;
                }
                else if (font.Color.Rgb != null && iteratingFont.Color.Rgb != null && font.Color.Rgb.Value == iteratingFont.Color.Rgb.Value)
                {
                    ConformCount++;
                }

                if (ConformCount == 7)
                    return fontIndex;

                fontIndex++;
            }

            if (AppendIfNonExist)
            {
                // The candidate built above is appended itself, so the stored font is exactly the
                // one that was compared.
                this.workbookPart.WorkbookStylesPart.Stylesheet.Fonts.Append(font);
                return UInt32Value.FromUInt32((uint)(this.workbookPart.WorkbookStylesPart.Stylesheet.Fonts.Count() - 1));
            }

            return (uint)fonts.Count() + (UInt32Value)1;
        }
    }
}
