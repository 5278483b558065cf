/*
 * These tests run the library end to end. Each one builds a workbook or fills a Word form through
 * the library's interfaces and saves it, then inspects the result twice: through the library's own
 * reading calls and directly through the Open XML SDK. Files go into TempFolder's per-class
 * temporary folder. Every saved package is checked with OpenXmlValidator, where an empty result
 * means the package is schema-valid. The spreadsheet checks use Cells to turn a row into strings,
 * with the cell type code appended after a colon when asked.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using ExcelOpenXML;
using Xunit;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ExcelOpenXML.Tests
{
    /// <summary>
    /// One test per use of the library, as a COM client runs it.
    /// </summary>
    public class DocumentTests : TempFolder
    {
        [Fact]
        public void WrittenWorkbookOpensAgainWithItsValuesTypesAndMergesAndValidates()
        {
            string path = Path.Combine(Folder, "written.xlsx");
            IOpenXmlDocument doc = new OpenXmlDocument();
            Assert.True(doc.Create(path));
            IOpenXmlWorksheet sheet = doc.AddWorksheet("Data");
            sheet.AddColumn("Name", "A");
            IOpenXmlRow header = sheet.AddRow();
            // Cell A gets no value of its own, yet it reads back as Name, the text AddColumn gave
            // column A, so the true flag ties the cell to that mapping.
            IOpenXmlCell title = header.AddCell("A", true);
            title.SetStyle(14);
            // The merge leaves B without a written cell, so on reading B is filled in as a blank
            // and the row gives Name, empty, empty.
            sheet.MergeCells(title, header.AddCell("C"));
            IOpenXmlRow row = sheet.AddRow();
            // AddNewCell takes the column after the last one, so these seven values land in A to
            // G. True stores the text in the shared string table and false writes it inline, and
            // both read back as type 0.
            row.AddNewCell().SetStringValue("Ann", true);
            row.AddNewCell().SetStringValue("inline");
            row.AddNewCell().SetNumberValue(38.5);
            row.AddNewCell().SetBooleanValue(true);
            // 31120 is the OLE Automation serial of 14 March 1985, the same day TypedSheet writes.
            row.AddNewCell().SetDateValue(31120);
            row.AddNewCell().SetCurrencyValue(5200.5);
            row.AddNewCell().SetPercentageValue(0.25);
            // The true argument turns off this sheet's grid lines, which is what the last
            // assertion checks.
            doc.AddWorksheet("Second", true).AddRow().AddNewCell().SetStringValue("second", true);
            string error;
            // Save reports failure through its return value, and error becomes the assertion
            // message.
            Assert.True(doc.Save(out error), error);

            var read = new OpenXmlDocument();
            Assert.True(read.Open(path, out error), error);
            Assert.Empty(new OpenXmlValidator().Validate(read.Document));
            read.SetSheetName("Data");
            IOpenXmlRowlList rows = read.GetRows();
            Assert.Equal(new[] { "Name", "", "" }, Cells(rows.GetByIndex(0)));
            // The expected type codes are 0 text, 1 boolean, 2 number, 3 date and 4 currency. The
            // percentage comes back as 2, the number code, and true comes back as 1.
            Assert.Equal(new[] { "Ann:0", "inline:0", "38.5:2", "1:1", "31120:3", "5200.5:4", "0.25:2" }, Cells(rows.GetByIndex(1), true));
            // GetSheetID gives the sheet's relationship id, which GetPartById resolves to its
            // worksheet part.
            S.Worksheet data = ((WorksheetPart)read.Document.WorkbookPart.GetPartById(read.GetSheetID("Data"))).Worksheet;
            Assert.Equal("A1:C1", data.Descendants<S.MergeCell>().Single().Reference.Value);
            Assert.Equal(14u, data.Descendants<S.Cell>().First().StyleIndex.Value);

            read.SetSheetName("Second");
            Assert.Equal(new[] { "second" }, Cells(read.GetRows().GetByIndex(0)));
            var second = (WorksheetPart)read.Document.WorkbookPart.GetPartById(read.GetSheetID("Second"));
            Assert.False(second.Worksheet.Descendants<S.SheetView>().Single().ShowGridLines.Value);
        }

        [Fact]
        public void BarChartIsSavedWithItsDataTitleLegendAndLabelsAndValidates()
        {
            string path = Path.Combine(Folder, "chart.xlsx");
            IOpenXmlDocument doc = new OpenXmlDocument();
            Assert.True(doc.Create(path));
            // The data sheet has no drawing, so the chart sheet is the only worksheet with a
            // drawings part.
            doc.AddWorksheet("Data").AddRow().AddNewCell().SetNumberValue(1);
            IOpenXmlWorksheet sheet = doc.AddWorksheet("Chart", true);
            // Type 1 is expected to give a vertical column chart. Each data call after it adds one
            // category with its value.
            sheet.AddBarChart(1);
            sheet.AddChartIntData("North", 120);
            sheet.AddChartDoubleData("South", 95.5);
            sheet.SetChartTitle("Sales");
            // Legend code 4 is expected to come out as Top.
            sheet.SetLegendPosition(4);
            sheet.SetLabelOptions(true, true, true, false);
            string error;
            Assert.True(doc.Save(out error), error);

            using (SpreadsheetDocument file = SpreadsheetDocument.Open(path, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(file));
                WorksheetPart chartSheet = file.WorkbookPart.WorksheetParts.Single(p => p.DrawingsPart != null);
                Assert.NotNull(chartSheet.Worksheet.GetFirstChild<S.Drawing>());
                C.Chart chart = chartSheet.DrawingsPart.ChartParts.Single().ChartSpace.GetFirstChild<C.Chart>();
                C.BarChart bar = chart.Descendants<C.BarChart>().Single();
                Assert.Equal(C.BarDirectionValues.Column, bar.BarDirection.Val.Value);
                // Categories are read from NumericValue, the SDK's class for the cached point
                // value in both string and number caches.
                Assert.Equal(new[] { "North", "South" }, bar.Descendants<C.CategoryAxisData>().Single().Descendants<C.NumericValue>().Select(v => v.Text));
                Assert.Equal(new[] { "120", "95.5" }, bar.Descendants<C.Values>().Single().Descendants<C.NumericValue>().Select(v => v.Text));
                Assert.Equal("Sales", chart.Title.InnerText);
                Assert.Equal(C.LegendPositionValues.Top, chart.Legend.LegendPosition.Val.Value);
                C.DataLabels labels = bar.GetFirstChild<C.DataLabels>();
                Assert.True(labels.GetFirstChild<C.ShowValue>().Val.Value);
                Assert.True(labels.GetFirstChild<C.ShowCategoryName>().Val.Value);
                Assert.False(labels.GetFirstChild<C.ShowPercent>().Val.Value);
            }
        }

        [Fact]
        public void ReadingGivesSheetsColumnsRowsSharedStringsAndStyles()
        {
            OpenXmlDocument doc = WriteAndOpen(TypedSheet);

            IOpenXmlSheetList sheets = doc.GetSheetList();
            Assert.Equal(1, sheets.GetCount());
            Assert.Equal("Data", sheets.GetByIndex(0).GetName());
            IOpenXmlColumnList columns = doc.GetColumnInfo(true);
            Assert.Equal("Pay", columns.GetByIndex(2).GetName());
            Assert.Equal(4, columns.GetByIndex(2).GetColumnType());
            IOpenXmlRowlList rows = doc.GetRows();
            Assert.Equal(3, rows.GetCount());
            Assert.Equal(new[] { "Ann", "31120", "5200.5", "1", "42", "n/a" }, Cells(rows.GetByIndex(2)));
            Assert.Equal("Name", doc.GetSharedString(0));
            Assert.True(doc.IsDate(1));
            Assert.True(doc.IsCurrency(2));
        }

        [Theory]
        [InlineData("missing.xlsx", null)]
        [InlineData("broken.xlsx", "not a workbook")]
        public void MissingOrBrokenFileOpensAsFalseWithTheReason(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            // Null content leaves no file at all; otherwise the file exists but holds plain text,
            // not a zip package.
            if (content != null)
            {
                File.WriteAllText(path, content);
            }

            string error;
            Assert.False(new OpenXmlDocument().Open(path, out error));
            // Both cases must give false with a non-empty reason instead of throwing.
            Assert.NotEmpty(error);
        }

        [Fact]
        public void WordFormGetsOnePagePerRecordWithItsValuesRowsAndFooterDate()
        {
            string path = Path.Combine(Folder, "form.docx");
            // The template is expected next to the test assembly. Working on a copy leaves it
            // unchanged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FormTemplate.docx"), path);
            IOpenXMLWordDocument form = new OpenXmlWordDoc();
            string error;
            Assert.True(form.Open(path, out error), error);
            // The table's first heading reads back as Field, followed by the Old value and New
            // value headings.
            form.SetFieldText("Field");
            foreach (string name in new[] { "Ann", "Bob" })
            {
                form.SetName(name);
                form.SetSupervisorName("Boss of " + name);
                form.SetCommentText("About " + name);
                form.AddFields("Title", "old " + name, "new " + name);
                if (name == "Ann")
                {
                    form.AddFields("Grade", "3", "4");
                }
                // Rows are emptied only after the page is added, so each page keeps its own rows.
                // Bob's page has no Grade, which shows the table was cleared between records.
                form.AddNewPage();
                form.EmptyFieldsTable();
            }
            Assert.True(form.Save());

            using (WordprocessingDocument file = WordprocessingDocument.Open(path, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(file));
                W.Body body = file.MainDocumentPart.Document.Body;
                // Each record's page starts at a body element holding a page-break-before
                // property, so two records give two such elements.
                var pages = body.ChildElements.Where(e => e.Descendants<W.PageBreakBefore>().Any()).ToList();
                Assert.Equal(2, pages.Count);
                // The body text is split where Bob's page starts.
                string first = string.Concat(body.ChildElements.TakeWhile(e => e != pages[1]).Select(e => e.InnerText));
                string second = string.Concat(body.ChildElements.SkipWhile(e => e != pages[1]).Select(e => e.InnerText));
                Assert.Contains("AnnTitle", first);
                Assert.Contains("Boss of Ann", first);
                Assert.Contains("About Ann", first);
                Assert.Contains("FieldOld valueNew valueTitleold Annnew AnnGrade34", first);
                Assert.Contains("BobTitle", second);
                Assert.Contains("FieldOld valueNew valueTitleold Bobnew Bob", second);
                Assert.DoesNotContain("Grade", second);
                // No merge field placeholder may survive on either page.
                Assert.DoesNotContain("«TC_Name»", first + second);
                string footer = file.MainDocumentPart.FooterParts.Single().Footer.InnerText;
                // The date is compared in the current culture's short date format at the moment of
                // the check.
                Assert.Contains(DateTime.Now.ToShortDateString(), footer);
            }
        }
    }
}
