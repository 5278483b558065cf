/*
 * Wraps an Open XML SpreadsheetDocument behind a COM-visible interface, for both reading and
 * writing workbooks. To read, Open loads the package read-only and caches each style's number
 * format; SetSheetName then picks a sheet that GetRows and GetColumnInfo find through GetSheetID.
 * GetColumnInfo walks that sheet's rows through GetExcelCellEnumerator, which fills column gaps,
 * and sorts each cell with IsDate and IsCurrency against the cached style data. To write, Create
 * builds an empty workbook with a shared string table and a stylesheet, AddWorksheet appends
 * sheets, AddSharedString and IndexOfSharedString manage shared text, and Save closes the package.
 * Document and SheetName are shared by all of these, and the two style caches are filled only by
 * Open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

// Reference the SpreadsheetDocument class
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.IO;
using System.Globalization;
using System.Collections;

//https://msdn.microsoft.com/en-us/library/office/hh298508.aspx
namespace ExcelOpenXML
{
    /// <summary>
    /// The fixed GUID keeps the COM class identity stable across builds, so COM clients that
    /// registered this class keep finding it.
    /// </summary>
    [Guid("FF8876CB-2023-45C3-9972-1282E293604B")]
    [ComVisible(true)]
    public class OpenXmlDocument : IOpenXmlDocument
    {
        /// <summary>
        /// Set by Open or Create; almost every other member reads through it, so one of those must
        /// have succeeded first.
        /// </summary>
        public SpreadsheetDocument Document { get; set; }
        /// <summary>
        /// Backing field for Worksheet; once it is filled, it is never reset for the life of this
        /// object.
        /// </summary>
        private Worksheet _worksheet;
        public Worksheet Worksheet
        {
            // Lazily takes the first part that WorksheetParts returns and caches it. First throws
            // when the workbook has no worksheet part yet, for example right after Create and
            // before any AddWorksheet.
            get { return _worksheet ?? (_worksheet = Document.WorkbookPart.WorksheetParts.First().Worksheet); }
        }

        /// <summary>
        /// Maps custom number format ids from the stylesheet's numbering formats to their format
        /// codes; IsDate and IsCurrency look codes up here.
        /// </summary>
        private Dictionary<uint, string> _formatMappings;
        /// <summary>
        /// Position in this list equals a cell's StyleIndex, and the value is that cell format's
        /// number format id as a boxed uint, so readers unbox it with (uint).
        /// </summary>
        private ArrayList _cellFormats;
        
        /// <summary>
        /// Name that GetRows and GetColumnInfo look up through GetSheetID, with an exact,
        /// case-sensitive match.
        /// </summary>
        public string SheetName { get; set; }
        /// <summary>
        /// Opens the file read-only and caches the style data that IsDate and IsCurrency need.
        /// Returns false with the exception message in error, and the package closed, when anything
        /// fails, including a workbook with no styles part.
        /// </summary>
        public bool Open(string filePath, out string error)
        {
            error = "";

            try
            {
                // Opened read-only, so edits made through this object cannot be written back to
                // the file.
                Document = SpreadsheetDocument.Open(filePath, false);

                _formatMappings = new Dictionary<uint, string>();
                WorkbookStylesPart wsp = Document.WorkbookPart.WorkbookStylesPart;
                // A stylesheet can hold numbering format groups; every NumberingFormat in each
                // group is added to the map.
                IEnumerable<NumberingFormats> nfsList = wsp.Stylesheet.ChildElements.OfType<NumberingFormats>();
                foreach (NumberingFormats nfs in nfsList)
                {
                    IEnumerable<NumberingFormat> nfList = nfs.ChildElements.OfType<NumberingFormat>();
                    foreach (NumberingFormat nf in nfList)
                    {
                        // Dictionary.Add throws on a repeated format id, which makes Open fail
                        // through the catch below.
                        _formatMappings.Add(nf.NumberFormatId.Value, nf.FormatCode);
                    }
                }

                _cellFormats = new ArrayList();
                CellFormats cfs = Document.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats;
                // Enumerates the cell formats in document order, so the list index lines up with
                // the StyleIndex that cells store.
                foreach (OpenXmlElement oxe in cfs)
                {
                    CellFormat cf = (CellFormat)oxe;

                    // A cell format without a number format id is recorded as 0.
                    uint formatId = cf.NumberFormatId != null ? cf.NumberFormatId.Value : 0;

                    _cellFormats.Add(formatId);
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                // The null-conditional close covers a failure in SpreadsheetDocument.Open itself,
                // where Document may not have been assigned.
                Document?.Close();
                return false;
            }
        }

        /// <summary>
        /// Builds a new, empty workbook. Returns false on any failure and closes whatever was
        /// created before the failure.
        /// </summary>
        public bool Create(string filePath)
        {
            try
            {
                // Create a blank document and get the WorkbookPart
                Document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook, true);
                // Each part gets its root element and is saved right after it is added, so the
                // part already has content when later steps read it.
                Document.AddWorkbookPart();

                Document.WorkbookPart.Workbook = new Workbook();
                Document.WorkbookPart.Workbook.Save();

                SharedStringTablePart sst = Document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                sst.SharedStringTable = new SharedStringTable();
                sst.SharedStringTable.Save();

                // AddWorksheet finds this Sheets element through GetFirstChild and appends to it,
                // so it must exist before any sheet is added.
                Document.WorkbookPart.Workbook.Sheets = new Sheets();
                Document.WorkbookPart.Workbook.Save();

                // The stylesheet starts with no children, which AddBasicStyles depends on because
                // it inserts at fixed positions 0 to 5.
                WorkbookStylesPart styleps = Document.WorkbookPart.AddNewPart<WorkbookStylesPart>();
                styleps.Stylesheet = new Stylesheet();
                styleps.Stylesheet.Save();

                // The relative file name resolves against the process's current working directory,
                // not the assembly's folder.
                bool hasPredefinedStyles = File.Exists("PredefinedStyles.xml");
                if (!hasPredefinedStyles)
                {
                    AddBasicStyles();
                }
                else
                {
                    using (StreamReader sr = new StreamReader("PredefinedStyles.xml"))
                    {
                        string xmlString = sr.ReadToEnd();

                        // The whole file text becomes the stylesheet's content in place of the
                        // built-in styles.
                        AddPredefinedStyles(xmlString);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                Document?.Close();
                return false;
            }
        }

        /// <summary>
        /// Fills an empty stylesheet. Children go in at positions 0 to 5 in the order the
        /// stylesheet schema requires: numbering formats, fonts, fills, borders, cell style
        /// formats, cell formats. The position of each font, fill, border and cell format is its
        /// id, and cell formats and cells reference those ids, so inserting, removing or reordering
        /// an entry shifts every later reference.
        /// </summary>
        public bool AddBasicStyles()
        {
            Stylesheet stylesheet = Document.WorkbookPart.WorkbookStylesPart.Stylesheet;

            //Numbering formats
            stylesheet.InsertAt(new NumberingFormats(), 0);
            NumberingFormats numberingFormats = stylesheet.GetFirstChild<NumberingFormats>();
            NumberingFormat numberingFormatCurrency = new NumberingFormat();
            // Custom number format 164. Its code uses the currency symbol of the current UI
            // culture at creation time; with "$" the code becomes "\"$ \" #,##0.00". IsCurrency
            // later matches on the symbol of the culture at read time.
            numberingFormatCurrency.NumberFormatId = 164;
            numberingFormatCurrency.FormatCode = "\"" + CultureInfo.CurrentUICulture.NumberFormat.CurrencySymbol+ " \" #,##0.00";
            numberingFormats.InsertAt(numberingFormatCurrency, 0);

            numberingFormats = stylesheet.GetFirstChild<NumberingFormats>();
            NumberingFormat numberingFormatDateTime = new NumberingFormat();
            // Format id 22 gets an explicit code; IsDate already counts 22 as a date by its id
            // range.
            numberingFormatDateTime.NumberFormatId = 22;
            numberingFormatDateTime.FormatCode = "mm/dd/yyyy";
            numberingFormats.InsertAt(numberingFormatDateTime, 1);

            //Fonts
            stylesheet.InsertAt(new Fonts(), 1);
            Fonts fonts = stylesheet.GetFirstChild<Fonts>();
            // Font 0; fonts 1 to 4 below are referenced by FontId in the cell formats.
            fonts.InsertAt(new Font() { FontSize = new FontSize() { Val = 11 }, FontName = new FontName() { Val = "Calibri" } }, 0);

            fonts = stylesheet.GetFirstChild<Fonts>();
            fonts.InsertAt(new Font() { FontSize = new FontSize() { Val = 18 }, FontName = new FontName() { Val = "Tahoma" }, Bold = new Bold() }, 1);

            fonts = stylesheet.GetFirstChild<Fonts>();
            fonts.InsertAt(new Font() { FontSize = new FontSize() { Val = 12 }, FontName = new FontName() { Val = "Tahoma" }, Bold = new Bold() }, 2);

            fonts = stylesheet.GetFirstChild<Fonts>();
            fonts.InsertAt(new Font() { FontSize = new FontSize() { Val = 10 }, FontName = new FontName() { Val = "Tahoma" } }, 3);

            fonts = stylesheet.GetFirstChild<Fonts>();
            fonts.InsertAt(new Font() { FontSize = new FontSize() { Val = 10 }, FontName = new FontName() { Val = "Tahoma" }, Bold = new Bold() }, 4);

            //fills
            stylesheet.InsertAt(new Fills(), 2);
            Fills fills = stylesheet.GetFirstChild<Fills>();
            // pattern 0
            fills.InsertAt(new Fill() { PatternFill = new PatternFill() { PatternType = PatternValues.None } }, 0);

            //pattern 1
            fills = stylesheet.GetFirstChild<Fills>();
            // Fills after these two are addressed by FillId 3 to 7 in the cell formats further
            // down.
            fills.InsertAt(new Fill(new PatternFill() { PatternType = PatternValues.Gray125 }), 1);

            //pattern 2 - Yellow
            fills = stylesheet.GetFirstChild<Fills>();
            fills.InsertAt(new Fill(new PatternFill(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FFFFFF00" } }) { PatternType = PatternValues.Solid }), 2);

            //pattern 3
            fills = stylesheet.GetFirstChild<Fills>();
            fills.InsertAt(new Fill(new PatternFill(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FFEDECF2" } }) { PatternType = PatternValues.Solid }), 3);

            //pattern 4
            fills = stylesheet.GetFirstChild<Fills>();
            fills.InsertAt(new Fill(new PatternFill(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FFD6DECD" } }) { PatternType = PatternValues.Solid }), 4);


            //pattern 5
            fills = stylesheet.GetFirstChild<Fills>();
            fills.InsertAt(new Fill(new PatternFill(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FFE8CACD" } }) { PatternType = PatternValues.Solid }), 5);

            //pattern 6
            fills = stylesheet.GetFirstChild<Fills>();
            fills.InsertAt(new Fill(new PatternFill(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FFE0DACD" } }) { PatternType = PatternValues.Solid }), 6);

            //pattern 7
            fills = stylesheet.GetFirstChild<Fills>();
            fills.InsertAt(new Fill(new PatternFill(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FFCECFD4" } }) { PatternType = PatternValues.Solid }), 7);

            //Borders
            // no border
            stylesheet.InsertAt(new Borders(), 3);
            Borders borders = stylesheet.GetFirstChild<Borders>();
            // Border 0 has every side present but no style, so cell formats that do not set
            // BorderId get no visible border.
            borders.InsertAt(new Border()
            {
                LeftBorder = new LeftBorder(),
                RightBorder = new RightBorder(),
                TopBorder = new TopBorder(),
                BottomBorder = new BottomBorder(),
                DiagonalBorder = new DiagonalBorder()
            }, 0);

            // thin border
            borders = stylesheet.GetFirstChild<Borders>();
            // Border 1 draws thin, automatic-colour lines on all four sides; cell formats 11, 13,
            // 15 and 16 use it.
            borders.InsertAt(new Border(new LeftBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                                        new RightBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                                        new TopBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                                        new BottomBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                                        new DiagonalBorder()), 1);

            // double top and bottom border
            borders = stylesheet.GetFirstChild<Borders>();
            // Border 2 draws double lines only at the top and bottom; cell format 12 uses it.
            borders.InsertAt(new Border(new LeftBorder(),
                                        new RightBorder(),
                                        new TopBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Double },
                                        new BottomBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Double },
                                        new DiagonalBorder()), 2);

            //Cell Styles
            stylesheet.InsertAt(new CellStyleFormats(), 4);
            CellStyleFormats csfs = stylesheet.GetFirstChild<CellStyleFormats>();
            // The single cell style format, id 0, which every cell format below names through
            // FormatId = 0.
            csfs.InsertAt(new CellFormat()
            {
                NumberFormatId = 0,
                FontId = 0,
                FillId = 0,
                BorderId = 0
            }, 0);

            // Cells pick these through StyleIndex: 0 default, 1 number format 22, 2 currency
            // format 164, 3 number format 10, 4 to 8 fills 3 to 7, 9 font 1, 10 fill 6 with font
            // 2, 11 font 3 with thin border, 12 font 4 with double top and bottom border, 13 as 11
            // plus format 10, 14 font 4, 15 font 4 with thin border, 16 as 11 plus currency format
            // 164.
            stylesheet.InsertAt(new CellFormats(), 5);
            CellFormats cfs = stylesheet.GetFirstChild<CellFormats>();

            cfs.InsertAt(new CellFormat()
            {
                    FormatId = 0,
                    NumberFormatId = 0
            }, 0);
            cfs = stylesheet.GetFirstChild<CellFormats>();
            // ApplyNumberFormat is set on formats 1 to 3, which exist to carry a number format.
            cfs.InsertAt(new CellFormat
            { 
                ApplyNumberFormat = true,
                FormatId = 0,
                NumberFormatId = 22,
                FontId = 0,
                FillId = 0,
                BorderId = 0

            }, 1);
            cfs = stylesheet.GetFirstChild<CellFormats>();

            cfs.InsertAt(new CellFormat
            {
                ApplyNumberFormat = true,
                FormatId = 0,
                NumberFormatId = 164,
                FontId = 0,
                FillId = 0,
                BorderId = 0

            }, 2);
            cfs = stylesheet.GetFirstChild<CellFormats>();

            cfs.InsertAt(new CellFormat
            {
                ApplyNumberFormat = true,
                FormatId = 0,
                NumberFormatId = 10,
                FontId = 0,
                FillId = 0,
                BorderId = 0

            }, 3);

            cfs = stylesheet.GetFirstChild<CellFormats>();

            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FillId = 3
            }, 4);
            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FillId = 4
            }, 5);
            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FillId = 5
            }, 6);
            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FillId = 6
            }, 7);
            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FillId = 7
            }, 8);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 1
            }, 9);


            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FillId = 6,
                FontId = 2
            }, 10);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 3,
                BorderId = 1
            }, 11);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 4,
                BorderId = 2
            }, 12);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 3,
                BorderId = 1,
                NumberFormatId = 10
            }, 13);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 4
            }, 14);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 4,
                BorderId = 1
            }, 15);

            cfs = stylesheet.GetFirstChild<CellFormats>();
            cfs.InsertAt(new CellFormat
            {
                FormatId = 0,
                FontId = 3,
                BorderId = 1,
                NumberFormatId = 164
            }, 16);
            // Saves only the stylesheet part; the other parts are saved by their own calls or when
            // the package closes.
            stylesheet.Save();
            return true;
        }

        /// <summary>
        /// Replaces the stylesheet's children with the given XML. Style indexes then come from that
        /// XML, not from AddBasicStyles. It always returns true; exceptions go to the caller, which
        /// in Create is caught and turned into false.
        /// </summary>
        public bool AddPredefinedStyles(string xml)
        {
            Document.WorkbookPart.WorkbookStylesPart.Stylesheet.InnerXml = xml;
            Document.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
            return true;
        }

        /// <summary>
        /// Saves the Worksheet property's worksheet; closing the package, opened with autoSave by
        /// Create, saves every other changed part. The package is closed even when the save fails,
        /// so the document cannot be used after the call.
        /// </summary>
        public bool Save(out string error)
        {
            error = "";

            try
            {
                // The inner try/finally closes the package even when the worksheet save throws;
                // the outer catch turns a failure in either step into false plus its message.
                try
                {
                    Worksheet.Save();
                }
                finally
                {
                    Document.Close();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a worksheet part and registers it in the workbook's Sheets list under the given
        /// name. It returns a wrapper around the new worksheet with Parent pointing back here, or
        /// null on any exception; a failure after the part was added leaves that part in the
        /// package.
        /// </summary>
        public IOpenXmlWorksheet AddWorksheet(string name, bool bHideGridLines=false)
        {
            try
            {
                // Relies on the Sheets element that Create adds; without it sheets is null and the
                // Append below throws into the catch.
                Sheets sheets = Document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                WorksheetPart newWorksheetPart = Document.WorkbookPart.AddNewPart<WorksheetPart>();
                if (bHideGridLines)
                {
                    // SheetViews comes before SheetData because the worksheet schema fixes that
                    // child order; ShowGridLines false hides gridlines in the first workbook view.
                    newWorksheetPart.Worksheet = new Worksheet(new SheetViews(new SheetView() { WorkbookViewId = 0, ShowGridLines = new BooleanValue(false)  }), new SheetData());
                }
                else
                {
                    newWorksheetPart.Worksheet = new Worksheet(new SheetData());
                }
                newWorksheetPart.Worksheet.Save();

                // Id is the relationship id that ties the Sheet entry to its part. SheetId is one
                // more than the current sheet count, so with two sheets the new one gets 3.
                Sheet sheet = new Sheet()
                {
                    Id = Document.WorkbookPart.GetIdOfPart(newWorksheetPart),
                    SheetId = (uint)(Document.WorkbookPart.Workbook.Sheets.Count() + 1),
                    Name = name
                };

                sheets.Append(sheet);
                Document.WorkbookPart.Workbook.Save();

                OpenXmlWorksheet worksheet = new OpenXmlWorksheet(newWorksheetPart.Worksheet);
                worksheet.Parent = this;

                return worksheet;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends the text as a new shared string item unless an item with the same inner text
        /// already exists, so repeated calls store it once. The check scans the whole table, so
        /// each call costs time in proportion to its size. It always returns true.
        /// </summary>
        public bool AddSharedString(string stringItem, bool bSave = true)
        {
            SharedStringTable sharedStringTable = Document.WorkbookPart.SharedStringTablePart.SharedStringTable;

            if (sharedStringTable.All(item => item.InnerText != stringItem))
            {
                sharedStringTable.AppendChild(new SharedStringItem(new Text(stringItem)));
                // Passing false lets callers add many strings and save the table once; until then
                // the item exists only in memory.
                if (bSave)
                {
                    sharedStringTable.Save();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the zero-based position of the first SharedStringItem whose inner text equals
        /// the argument, or -1 when none does. That position is the value a shared-string cell
        /// stores.
        /// </summary>
        public int IndexOfSharedString(string stringItem)
        {
            SharedStringTable sharedStringTable = Document.WorkbookPart.SharedStringTablePart.SharedStringTable;
            bool bFound = false;

            int x = 0;
            IEnumerable<SharedStringItem> sharedStrings = sharedStringTable.Elements<SharedStringItem>();
            // The counter advances only past items that do not match, so on a match it already
            // holds that item's index.
            foreach (SharedStringItem ssi in sharedStrings)
            {
                if (ssi.InnerText == stringItem)
                {
                    bFound = true;
                    break;
                }
                x++;
            }

            if (!bFound)
            {
                return -1;
            }
            else
            {
                return x;
            }
        }
        
        /// <summary>
        /// Turns a 1-based column number into its letter name, building it from the last letter
        /// backwards. For 28, the remainder 27 % 26 = 1 gives "B" and leaves (28 - 1) / 26 = 1,
        /// whose remainder 0 gives "A", so the result is "AB". An index of 0 gives an empty string.
        /// </summary>
        public static string ColumnNameFromIndex(uint columnIndex)
        {
            string columnName = "";
            while (columnIndex > 0)
            {
                // Subtracting 1 first makes the letters 1-based, so 26 gives "Z" rather than
                // "A0"-style carries.
                uint remainder = (columnIndex - 1) % 26;
                columnName = Convert.ToChar('A' + remainder) + columnName;
                columnIndex = ((columnIndex - remainder) / 26);
            }
            return columnName;
        }

        /// <summary>
        /// Returns every Sheet entry in workbook order wrapped in a sheet list, or null if anything
        /// throws, such as a child that is not a Sheet.
        /// </summary>
        public IOpenXmlSheetList GetSheetList()
        {
            try
            {
                WorkbookPart wbPart = Document.WorkbookPart;
                Sheets thesheetcollection = wbPart.Workbook.Sheets;

                OpenXmlSheetList list = new OpenXmlSheetList();

                foreach (OpenXmlElement element in thesheetcollection)
                {
                    Sheet theSheet = (Sheet)element;
                    list.AddSheet(theSheet);
                }

                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Scans every row of the sheet named by SheetName and returns one column per position
        /// seen, each with a name and a type code: 0 text or other, 1 boolean, 2 number, 3 date, 4
        /// currency. With bInFirstDataRow true, the first row supplies the names; otherwise the
        /// names are "F1", "F2" and so on. An exception during the scan returns the list with no
        /// columns added.
        /// </summary>
        public IOpenXmlColumnList GetColumnInfo(bool bInFirstDataRow)
        {
            OpenXmlColumnList list = new OpenXmlColumnList();

            ArrayList columnNames = new ArrayList();
            ArrayList columnTypes = new ArrayList();

            try
            {
                WorkbookPart wbPart = Document.WorkbookPart;
                // Find the sheet with the supplied name, and then use that 
                // Sheet object to retrieve a reference to the appropriate worksheet.
                string rID = GetSheetID(SheetName);
                // When no sheet has that name, GetSheetID returns an empty id, GetPartById throws,
                // and the catch returns an empty list.
                WorksheetPart wsPart = (WorksheetPart)wbPart.GetPartById(rID);
                if (wsPart != null)
                {
                    Worksheet theWorksheet = wsPart.Worksheet;

                    SheetData theSheetData = theWorksheet.GetFirstChild<SheetData>();

                    IEnumerable<Row> rows = theSheetData.Descendants<Row>();

                    int row = 0;
                    foreach (Row rowItem in rows)
                    {
                        // The gap-filling enumerator makes i the zero-based column, so a skipped
                        // cell still takes its place in the column's slot.
                        IEnumerator<Cell> enumerator = GetExcelCellEnumerator(rowItem);

                        int i = 0;
                        while (enumerator.MoveNext())
                        {
                            Cell cell = enumerator.Current;
                            String text = cell.InnerText;
                            if (text == null)
                            {
                                text = "";
                            }
                            int columnType = 0;

                            // A cell with an explicit non-number type is text (0) unless it is
                            // boolean (1); its type is never refined by style.
                            if (cell.DataType != null && cell.DataType.Value != CellValues.Number)
                            {
                                if (cell.DataType.Value == CellValues.SharedString)
                                {
                                    // A shared-string cell stores an index, which is swapped for
                                    // the string itself, so header names and text come out
                                    // readable; a non-numeric value throws into the catch.
                                    int stringIndex = int.Parse(text);
                                    text = GetSharedString(stringIndex);
                                }
                                else if (cell.DataType.Value == CellValues.Boolean)
                                {
                                    columnType = 1;
                                }
                            }
                            else
                            {
                                // Cells with no data type or type "n" are numeric, so their style's number
                                // format decides between date, currency and plain number. The date
                                // check wins when a format matches both.
                                uint styleIndex = cell.StyleIndex != null ? cell.StyleIndex.Value : 0;

                                // A blank cell, such as the one that stands for a missing cell,
                                // leaves the type open (-1) for the next row to set.
                                if (text.Length == 0)
                                {
                                    columnType = -1;
                                }
                                else if (IsDate(styleIndex))
                                {
                                    columnType = 3;
                                }
                                else if (IsCurrency(styleIndex))
                                {
                                    columnType = 4;
                                }
                                else
                                {
                                    columnType = 2;
                                }

                            }

                            // The first row fixes the column count, names and first guess of each
                            // type.
                            if (row == 0)
                            {
                                if (bInFirstDataRow)
                                {
                                    columnNames.Add(text);
                                }
                                else
                                {

                                    // For example, the third cell of the first row gets the name
                                    // "F3".
                                    int colName = i + 1;
                                    string name = "F" + colName;
                                    columnNames.Add(name);
                                }

                                columnTypes.Add(columnType);
                            }
                            else if (i < columnTypes.Count)
                            {
                                int type = (int)columnTypes[i];

                                if (type != columnType)
                                {
                                    // With a header row, the header's own type is meaningless, so
                                    // row 1 simply overwrites it.
                                    if (row == 1 && bInFirstDataRow != false)
                                    {
                                        // Later rows change a type only when they bring non-empty
                                        // text, so text beats number or date, or when the type is
                                        // still blank (-1). For example, with a header row, "Bob"
                                        // and 12.5 in row 1, and "Ann" and a blank in row 2, the
                                        // columns end as text (0) and number (2).
                                        columnTypes[i] = columnType;
                                    }
                                    else if (columnType == 0 && text.Length > 0 || type == -1)
                                    {
                                        columnTypes[i] = columnType;
                                    }
                                }
                            }
                            else
                            {
                                //no name extra props
                                int colName = i + 1;
                                // Cells beyond the first row's width add columns named after their
                                // position, typed by the first cell seen there.
                                string name = "F" + colName;
                                columnNames.Add(name);
                                columnTypes.Add(columnType);
                            }

                            i++;
                        }
                        row++;
                    }
                }

                // The names and types lists grow together, so the same index is valid in both.
                for (int col = 0; col < columnNames.Count; col++)
                {
                    string name = (string)columnNames[col];
                    // A column with nothing but blank cells counts as a number.
                    int type = (int)columnTypes[col] == -1 ? 2 : (int)columnTypes[col];

                    OpenXmlColumn openXmlColumn = new OpenXmlColumn(name, type);
                    list.AddColumn(openXmlColumn);
                }
                return list;
            }
            catch (Exception)
            {
                return list;
            }
        }

        /// <summary>
        /// Returns the inner text of the shared string table child at the given position, or null
        /// when the workbook has no shared string part. Callers must pass an index inside the
        /// table.
        /// </summary>
        public string GetSharedString(int index)
        {
            WorkbookPart wbPart = Document.WorkbookPart;

            // Retrieve ShareStringTablePart
            SharedStringTablePart ssTablePart = wbPart.SharedStringTablePart;
            string value = null;

            // Get the SharedStringItem from SharedStringTable.
            // and the use the InnerText property to retrieve it.
            if (ssTablePart != null)
            {
                value = ssTablePart.SharedStringTable.ChildElements[index].InnerText;
            }
            return value;
        }

        public void SetSheetName(string sheetName)
        {
            SheetName = sheetName;
        }

        /// <summary>
        /// Returns the relationship id of the first sheet whose name equals sheetName, comparing
        /// case-sensitively, or an empty string when none matches.
        /// </summary>
        public string GetSheetID(string sheetName)
        {
            // Retrieve a reference to the workbook part.
            WorkbookPart wbPart = Document.WorkbookPart;

            // Find the sheet with the supplied name, and then use that 
            // Sheet object to retrieve a reference to the first worksheet.

            Sheets theSheets = wbPart.Workbook.Sheets;

            string rID = "";

            foreach (OpenXmlElement element in theSheets)
            {
                Sheet theSheet = (Sheet)element;
                if (theSheet.Name == sheetName)
                {
                    rID = theSheet.Id;
                    break;
                }
            }

            return rID;
        }

        /// <summary>
        /// Collects every row of the sheet named by SheetName, in document order, into a row list
        /// that holds a reference back to this document. When the name matches no sheet, the list
        /// is returned empty.
        /// </summary>
        public IOpenXmlRowlList GetRows()
        {
            OpenXmlRowList list = new OpenXmlRowList();
            list.SetDocument(this);

            WorkbookPart wbPart = Document.WorkbookPart;
            // Find the sheet with the supplied name, and then use that 
            // Sheet object to retrieve a reference to the appropriate worksheet.
            string rID = GetSheetID(SheetName);
            // The empty-id check avoids calling GetPartById with an id that can never resolve.
            var wsPart = rID.Length > 0 ? (WorksheetPart)wbPart.GetPartById(rID) : null;
            if (wsPart != null)
            {
                Worksheet theWorksheet = wsPart.Worksheet;

                SheetData theSheetData = theWorksheet.GetFirstChild<SheetData>();

                IEnumerable<Row> rows = theSheetData.Descendants<Row>();

                foreach (Row row in rows)
                {
                    list.AddRow(row);
                }
            }

            return list;
        }
        
        /// <summary>
        /// Returns the first run of letters in a cell reference, so "AB12" gives "AB"; a reference
        /// with no letters gives an empty string.
        /// </summary>
        private string GetColumnName(string cellReference)
        {
            // Create a regular expression to match the column name portion of the cell name.
            var regex = new Regex("[A-Za-z]+");
            var match = regex.Match(cellReference);

            return match.Value;
        }

        /// <summary>
        /// Converts upper-case column letters to a zero-based index, reading the letters from the
        /// last one backwards. "A" gives 0, "Z" gives 25, "AA" gives 26 and "BA" gives 52.
        /// </summary>
        private int ConvertColumnNameToNumber(string columnName)
        {
            var regex = new Regex("^[A-Z]+$");
            // Lower-case or empty names fail this pattern and throw ArgumentException, even though
            // GetColumnName accepts lower-case letters.
            if (!regex.IsMatch(columnName))
            {
                throw new ArgumentException();
            }

            char[] columnNameCharacters = columnName.ToCharArray();
            Array.Reverse(columnNameCharacters);

            var columnIndex = 0;

            for (var i = 0; i < columnNameCharacters.Length; i++)
            {
                var c = columnNameCharacters[i];
                // Only the last letter is counted from 0, which turns the 1-based letter digits
                // into a 0-based result.
                var cNumber = i == 0 ? c - 'A' : c - 'A' + 1;
                columnIndex += cNumber * (int)Math.Pow(26, i);
            }

            return columnIndex;
        }

        /// <summary>
        /// Yields a row's cells by column position, inserting a blank cell for each column with no
        /// cell in the file. A row holding A1 and C1 yields A1, a blank, then C1, so consumers can
        /// use a running counter as the column index. Trailing missing columns are not padded.
        /// </summary>
        public IEnumerator<Cell> GetExcelCellEnumerator(Row row)
        {
            int currentCount = 0;
            foreach (Cell cell in row.Descendants<Cell>())
            {
                string columnName = GetColumnName(cell.CellReference);

                int currentColumnIndex = ConvertColumnNameToNumber(columnName);

                // currentCount is the next column index still owed; every index below the real
                // cell's column is filled with a blank.
                for (; currentCount < currentColumnIndex; currentCount++)
                {
                    // The blank has no data type and an empty value, so GetColumnInfo treats it as
                    // a numeric cell with empty text and types it -1.
                    Cell emptyCell = new Cell() { DataType = null, CellValue = new CellValue(string.Empty) };
                    yield return emptyCell;
                }

                yield return cell;
                currentCount++;
            }
        }

        /// <summary>
        /// True when the cell format at styleIndex uses a number format counted as a date. A style
        /// index outside the formats cached by Open returns false.
        /// </summary>
        public bool IsDate(uint styleIndex)
        {
            int index = (int)styleIndex;
            if (styleIndex < _cellFormats.Count)
            {
                uint formatId = (uint)_cellFormats[index];

                // && binds tighter than ||, so this is two ranges of built-in format ids, 14 to 22
                // and 45 to 47.
                if (formatId >= 14 && formatId <= 22 || formatId >= 45 && formatId <= 47)
                {
                    return true;
                }

                string formatString;
                if (_formatMappings.TryGetValue(formatId, out formatString))
                {
                    // Any custom format whose code contains "yy" counts as a date, so a format id
                    // mapped to "dd/mm/yyyy" returns true.
                    if (formatString.Contains("yy"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the style's number format is a custom one whose code contains the current UI
        /// culture's currency symbol. Built-in formats, which have no entry in the map, never
        /// count.
        /// </summary>
        public bool IsCurrency(uint styleIndex)
        {
            int index = (int)styleIndex;
            if (styleIndex < _cellFormats.Count)
            {
                uint formatId = (uint)_cellFormats[index];

                string formatString;
                if (_formatMappings.TryGetValue(formatId, out formatString))
                {
                    // The symbol comes from the culture at read time, so a code written with "$"
                    // matches only while that culture's symbol is "$".
                    if (formatString.Contains(CultureInfo.CurrentUICulture.NumberFormat.CurrencySymbol))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void CreateSpreadsheetCell(string cellName)
        {
            string columnName = GetColumnName(cellName);
            uint rowIndex = 2;
            
            // Reads the cached _worksheet field for rows with RowIndex 2; First throws
            // InvalidOperationException when there is no such row.
            IEnumerable<Row> rows = _worksheet.Descendants<Row>().Where(r => r.RowIndex.Value == rowIndex);
            Row row = rows.First();
            IEnumerable<Cell> cells = row.Elements<Cell>().Where(c => c.CellReference.Value == cellName);
        }
    }
}
