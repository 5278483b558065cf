using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OpenXmlExcel
{
    /// <summary>
    /// An .xlsx package with a stylesheet and its worksheets. GenerateXLSX must come first; the
    /// file is written by Save and released by Close.
    /// </summary>
    public class ExcelWorkBook
    {
        private SpreadsheetDocument document;
        private WorkbookPart workbookPart;

        /// <summary>
        /// Creates the file with an empty workbook. The stylesheet holds one entry in each list
        /// (two fills, as the format requires), so style index 0 is the plain Calibri 11 cell.
        /// </summary>
        public void GenerateXLSX(string path)
        {
            this.document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
            this.workbookPart = this.document.AddWorkbookPart();
            this.workbookPart.Workbook = new Workbook(new Sheets());

            var stylesPart = this.workbookPart.AddNewPart<WorkbookStylesPart>();
            stylesPart.Stylesheet = new Stylesheet(
                new Fonts(new Font(
                    new FontSize { Val = 11 },
                    new Color { Theme = 1U },
                    new FontName { Val = "Calibri" },
                    new FontFamilyNumbering { Val = 2 },
                    new FontCharSet { Val = 204 })),
                new Fills(
                    new Fill(new PatternFill { PatternType = PatternValues.None }),
                    new Fill(new PatternFill { PatternType = PatternValues.Gray125 })),
                new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())),
                new CellStyleFormats(new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U }),
                new CellFormats(new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U, FormatId = 0U }),
                new CellStyles(new CellStyle { Name = "Normal", FormatId = 0U, BuiltinId = 0U }));
        }

        /// <summary>
        /// Adds an empty worksheet named name at the end of the workbook.
        /// </summary>
        public ExcelWorkSheet CreateExcelWorksheet(string name)
        {
            var worksheetPart = this.workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            var sheetsElement = this.workbookPart.Workbook.Sheets;
            sheetsElement.Append(new Sheet
            {
                Id = this.workbookPart.GetIdOfPart(worksheetPart),
                SheetId = (uint)sheetsElement.Count() + 1,
                Name = name
            });

            return new ExcelWorkSheet(name)
            {
                ws = worksheetPart.Worksheet,
                document = this.document,
                workbook = this.workbookPart.Workbook,
                workbookPart = this.workbookPart
            };
        }

        public void Save()
        {
            foreach (var worksheetPart in this.workbookPart.WorksheetParts)
            {
                worksheetPart.Worksheet.Save();
            }

            this.workbookPart.WorkbookStylesPart.Stylesheet.Save();
            this.workbookPart.Workbook.Save();
        }

        public void Close()
        {
            this.document.Dispose();
        }
    }
}
