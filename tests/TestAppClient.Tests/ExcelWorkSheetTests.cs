/*
 * Tests ExcelWorkSheet from OpenXmlExcel: each test creates a workbook at a random temp path, adds
 * a sheet named styled, writes cells with optional CellProperty styles and reads them back through
 * GetCell and GetCellProperty. Tests that inspect the file call Save and Close, then reopen it
 * read-only with the OpenXML SDK. Dispose closes the book and deletes the file. Styled builds a
 * new property object on each call, so a test can change one without affecting another.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using OpenXmlExcel;
using System;
using System.IO;
using System.Linq;
using Xunit;
using DrawingFont = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;

namespace TestAppClient.Tests
{
    public class ExcelWorkSheetTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
        private readonly ExcelWorkBook book = new ExcelWorkBook();
        private readonly ExcelWorkSheet ws;

        public ExcelWorkSheetTests()
        {
            book.GenerateXLSX(path);
            ws = book.CreateExcelWorksheet("styled");
        }

        public void Dispose()
        {
            book.Close();
            File.Delete(path);
        }

        private static CellProperty Styled()
        {
            return new CellProperty
            {
                Font = new DrawingFont("Arial", 12, FontStyle.Bold),
                CellColor = new Color { Rgb = "FF0000FF" },
                CellBackgroundColor = new Color { Rgb = "FFFFFF00" },
                BorderColor = new Color { Rgb = "FF000000" },
                alignment = new Alignment { Horizontal = HorizontalAlignmentValues.Center }
            };
        }

        [Fact]
        public void WritesStyledValuesAndReadsThemBack()
        {
            ws.InsertCellInWorksheet(1, 1, "Текст", Styled());
            ws.InsertCellInWorksheet(2, 1, 42, null);
            ws.InsertCellInWorksheet(2, 2, 3.5, null);
            ws.InsertCellInWorksheet(2, 3, 7.25m, new CellProperty { NumberFormatId = 2, CustomNumberFormat = "0.000" });
            ws.InsertCellInWorksheet("D2", new DateTime(2023, 5, 17), null);
            ws.AppendMergeCells(1, 1, 1, 4);

            // Dates are stored as serial day numbers: 1 Jan 2023 is 44927, and 17 May is 136 days
            // later, 45063. The row and column overloads read the same cells as the A1 references.
            Assert.Equal(new[] { "Текст", "42", "3.5", "7.25", "45063" }, new[] { ws.GetCell("A1"), ws.GetCell(2, 1), ws.GetCell("B2"), ws.GetCell(2, 3), ws.GetCell("D2") }.Select(c => c.CellValue.Text));
            // Row 2 and column D are the furthest written; the merge arguments are first row,
            // first column, last row, last column, so 1, 1, 1, 4 is A1:D1.
            Assert.Equal(new[] { 2, 4 }, new[] { ws.GetMaxRow(), ws.GetMaxCols() });
            Assert.Equal("A1:D1", ws.GetMergedCells().Elements<MergeCell>().Single().Reference.Value);
            var header = ws.GetCellProperty(ws.GetCell("A1"));
            // Font, colours and alignment survive the trip through the stylesheet, and the size
            // comes back as a float.
            Assert.Equal(new object[] { Styled().Font.Name, 12f, "FF0000FF", "FFFFFF00", HorizontalAlignmentValues.Center },
                new object[] { header.Font.Name, header.Font.Size, header.CellColor.Rgb.Value, header.CellBackgroundColor.Rgb.Value, header.alignment.Horizontal.Value });
            Assert.Equal("0.000", ws.GetCellProperty(ws.GetCell("C2")).CustomNumberFormat);

            // After Save and Close the package must pass OpenXML validation and hold exactly the
            // five written cells.
            book.Save();
            book.Close();
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(doc));
                Assert.Equal(5, doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Count());
            }
        }

        [Fact]
        public void EqualStylesShareAFormatAndEachDifferenceMakesANewOne()
        {
            // Each variant changes one property of Styled, the first none; equal properties must
            // reuse a style index, and each one-property difference needs its own, so seven
            // variants give seven indices.
            var variants = new Action<CellProperty>[]
            {
                p => { },
                p => p.Font = new DrawingFont("Arial", 12),
                p => p.CellColor = new Color { Rgb = "FF00FF00" },
                p => p.CellBackgroundColor = new Color { Rgb = "FF00FF00" },
                p => p.BorderColor = new Color { Rgb = "FFFF0000" },
                p => p.alignment = null,
                p => p.NumberFormatId = 2,
            };
            var styles = variants.Select((change, i) =>
            {
                var cp = Styled();
                change(cp);
                // Variant i writes cell i + 1 of row 1, and the returned cell carries its
                // StyleIndex.
                return ws.InsertCellInWorksheet(1, i + 1, "x", cp).StyleIndex.Value;
            }).ToList();

            Assert.Equal(styles[0], ws.InsertCellInWorksheet(2, 1, "y", Styled()).StyleIndex.Value);
            Assert.Equal(variants.Length, styles.Distinct().Count());
        }

        [Fact]
        public void OnePropertyServesANumberThenADate()
        {
            var cp = Styled();
            ws.InsertCellInWorksheet("A1", 3.5, cp);
            ws.InsertCellInWorksheet("B1", new DateTime(2023, 5, 17), cp);

            // The same CellProperty used for a date gets built-in number format 14, the
            // SpreadsheetML short date, even after it served a plain number.
            Assert.Equal(14u, ws.GetCellProperty(ws.GetCell("B1")).NumberFormatId.Value);
        }

        [Fact]
        public void CustomFormatsOfTwoSheetsKeepTheirOwnCodes()
        {
            // Both sheets use format id 2 with their own custom code, and the second must not pick
            // up 0.000 from the first.
            ws.InsertCellInWorksheet("A1", 1.5, new CellProperty { NumberFormatId = 2, CustomNumberFormat = "0.000" });
            var second = book.CreateExcelWorksheet("second");
            second.InsertCellInWorksheet("A1", 1.5, new CellProperty { NumberFormatId = 2, CustomNumberFormat = "0.0" });

            Assert.Equal("0.0", second.GetCellProperty(second.GetCell("A1")).CustomNumberFormat);
        }

        [Fact]
        public void CellsAndRowsWrittenOutOfOrderAreStoredInOrder()
        {
            ws.InsertCellInWorksheet(5, 3, "C5", null);
            ws.InsertCellInWorksheet(5, 2, "B5", null);
            ws.InsertCellInWorksheet(3, 1, "A3", null);

            book.Save();
            book.Close();
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                // Cells are stored sorted by row and then by column, whatever the write order.
                Assert.Equal(new[] { "A3", "B5", "C5" }, doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Select(c => c.CellReference.Value));
            }
        }

        [Fact]
        public void NewTextReplacesTheOldAndNullMakesAnEmptyCell()
        {
            ws.InsertCellInWorksheet("A1", "old", null);
            ws.InsertCellInWorksheet("A1", "new", null);
            // Writing A1 twice keeps one cell with the newer text, and a null value still creates
            // the cell.
            ws.InsertCellInWorksheet("B1", null, null);

            Assert.Equal("new", ws.GetCell("A1").CellValue.Text);
            Assert.NotNull(ws.GetCell("B1"));
        }

        [Theory]
        [InlineData(52, "AZ1")]
        [InlineData(53, "BA1")]
        public void ColumnsBeyondZTakeTwoLetters(int column, string reference)
        {
            // Column letters count in base 26 with no zero: 52 is 1 × 26 + 26, A then Z, and 53 is
            // 2 × 26 + 1, B then A.
            ws.InsertCellInWorksheet(1, column, "x", null);

            Assert.Equal(reference, ws.GetCell(1, column).CellReference.Value);
        }

        [Fact]
        public void MergesAreKeptOnceAndSingleCellsNotMerged()
        {
            // Columns 27 and 28 are AA and AB; the repeated range is kept once, and the one-cell
            // range 3, 3 to 3, 3 adds nothing.
            ws.AppendMergeCells(1, 27, 2, 28);
            ws.AppendMergeCells(3, 3, 3, 3);
            ws.AppendMergeCells(1, 27, 2, 28);

            Assert.Equal("AA1:AB2", ws.GetMergedCells().Elements<MergeCell>().Single().Reference.Value);
        }
    }
}
