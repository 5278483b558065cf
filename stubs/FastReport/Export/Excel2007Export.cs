// Stand-in for the FastReport .NET engine's Excel 2007 export: an .xlsx written through
// DocumentFormat.OpenXml, one sheet row for each line of text objects of the prepared pages, a
// numeric text (a number or amount as the current culture prints it) as a number cell; with
// PageBreaks, a row break where each page starts.
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FastReport.Export.OoXML
{
    public class Excel2007Export : ExportBase
    {
        public bool PageBreaks { get; set; } = true;

        internal override void Export(Report report, Stream stream)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbook = doc.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                WorksheetPart sheet = workbook.AddNewPart<WorksheetPart>();
                SheetData data = new SheetData();
                RowBreaks breaks = new RowBreaks();
                sheet.Worksheet = new Worksheet(data);
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Report" }));
                uint r = 0;
                foreach (ReportPage page in report.PreparedPages)
                {
                    if (PageBreaks && r > 0)
                        breaks.AppendChild(new Break { Id = r, Max = 16383, ManualPageBreak = true });
                    foreach (var line in page.Texts.GroupBy(t => t.Top).OrderBy(g => g.Key))
                    {
                        Row row = data.AppendChild(new Row { RowIndex = ++r });
                        foreach (TextObject t in line.OrderBy(t => t.Left))
                        {
                            double number;
                            row.AppendChild(double.TryParse(t.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out number)
                                ? new Cell { CellValue = new CellValue(number.ToString(CultureInfo.InvariantCulture)) }
                                : new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(t.Text ?? "")) });
                        }
                    }
                }
                if (breaks.HasChildren)
                    sheet.Worksheet.AppendChild(breaks);
            }
        }
    }
}
