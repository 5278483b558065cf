/*
 * Exercises the FastReports wrapper end to end against a copy of the CustomTable.frx template and
 * the employees.xml sample data found beside the test assembly. Each test instance makes its own
 * temporary folder, copies the template into it and deletes the folder afterwards, so setters that
 * rewrite the template only touch that copy. Data goes in as an IStream built from the sample file
 * or from inline XML, and a template is loaded before anything else. ExportToExcel, ExportToPDF
 * and Save take no data and work from the report that the last Generate prepared. Results are read
 * back as text, as Latin-1 or Windows-1251 bytes, or as an OpenXML worksheet.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Xl = DocumentFormat.OpenXml.Spreadsheet;
using ReporterExample;
using Xunit;

// The preview window runs Application.Run on the test's thread: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reporter.Tests
{
    public class FastReportsTests : IDisposable
    {
        /// <summary>
        /// Folder of the test assembly, which holds the shipped CustomTable.frx and employees.xml
        /// that every test reads.
        /// </summary>
        static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A new GUID per instance, and xUnit builds a new instance for each test, so no two tests
        /// share a folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ReporterTests-" + Guid.NewGuid().ToString("N"));
        readonly string _template;
        readonly FastReports _r = new FastReports();

        public FastReportsTests()
        {
            Directory.CreateDirectory(_dir);
            _template = Out("CustomTable.frx");
            // Tests load this copy, so SetTemplateName and the other setters that write the
            // template back change only this file.
            File.Copy(Path.Combine(BaseDir, "CustomTable.frx"), _template);
        }

        public void Dispose()
        {
            // The recursive delete removes the template copy and every export the test wrote.
            Directory.Delete(_dir, true);
        }

        string Out(string name)
        {
            return Path.Combine(_dir, name);
        }

        /// <summary>
        /// Each call builds a new DataStream, so no Generate or export reuses a stream an earlier
        /// call already consumed; null falls back to the sample file.
        /// </summary>
        static IStream Data(string xml = null)
        {
            return new DataStream(xml != null ? Encoding.UTF8.GetBytes(xml) : File.ReadAllBytes(Path.Combine(BaseDir, "employees.xml")));
        }

        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps every byte to one char, so binary parts of a
        /// PDF cannot break the read and its ASCII operators stay searchable.
        /// </summary>
        static string Latin1(string path)
        {
            return File.ReadAllText(path, Encoding.GetEncoding(28591));
        }

        // The report's sheet in an exported .xlsx.
        Xl.Worksheet Sheet(string name)
        {
            // CloneNode copies the worksheet out so it stays usable after the using block closes
            // the package; Single fails the test if the export made more than one sheet.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(Out(name), false))
                return (Xl.Worksheet)doc.WorkbookPart.WorksheetParts.Single().Worksheet.CloneNode(true);
        }

        /// <summary>
        /// Exports the sample data to an in-memory HTML string and fails with the wrapper's last
        /// error as the message.
        /// </summary>
        string Html()
        {
            string html;
            Assert.True(_r.ExportToHTML(Data(), out html), _r.GetLastError());
            return html;
        }

        /// <summary>
        /// Name and description are written back into the template file: a second wrapper that
        /// loads the same path reads the new values.
        /// </summary>
        [Fact]
        public void Template()
        {
            Assert.True(_r.LoadTemplate(_template));
            // A failed load gives the reason and keeps the previous template.
            Assert.False(_r.LoadTemplate(Out("missing.frx")));
            Assert.Contains("missing.frx", _r.GetLastError());
            Assert.Equal(_template, _r.GetTemplatePath());
            Assert.Equal("Custom Table", _r.GetTemplateName());
            _r.SetTemplateName("Staff");
            _r.SetTemplateDescription("Edited");
            FastReports again = new FastReports();
            Assert.True(again.LoadTemplate(_template));
            Assert.Equal("Staff", again.GetTemplateName());
            Assert.Equal("Edited", again.GetTemplateDescription());

            Assert.Equal(new[] { "_Employees" }, _r.GetDataSources());
            // Each field type is the .NET type name followed by a second word; CustomTable
            // compares only the first word.
            DataField[] fields = _r.GetDataFields("_Employees");
            Assert.Equal(new[] { "Name", "Position", "Salary" }, fields.Select(f => f._name));
            Assert.Equal("System.Decimal Text", fields[2]._type);
            // The value set here is read back from GetTemlateParameters, while the Int32 Copies
            // parameter is absent, since only string parameters are listed.
            _r.SetTemlateParameter("Company", "Acme");
            Parameter[] parameters = _r.GetTemlateParameters();
            Assert.Equal("Acme", parameters.Single(p => p._name == "Company")._value);
            Assert.DoesNotContain(parameters, p => p._name == "Copies");
        }

        /// <summary>
        /// One Generate feeds every later export: the HTML string, the paged HTML file, Excel, PDF
        /// and the saved prepared report.
        /// </summary>
        [Fact]
        public void GenerateAndExport()
        {
            Assert.True(_r.LoadTemplate(_template));
            Assert.True(_r.Generate(Data()), _r.GetLastError());
            Assert.Contains(">Anna Berg<", Html());

            // With paging on, the file links to later pages by anchor; the in-memory HTML export
            // has no such page anchors.
            Assert.True(_r.ExportToHTMLFile(Data(), Out("paged.html"), true));
            Assert.Contains("href=\"#page2\"", File.ReadAllText(Out("paged.html")));
            Assert.DoesNotContain("id=\"page2\"", Html());

            Assert.True(_r.ExportToExcel(Out("report.xlsx")));
            Assert.Contains("Luis Garcia", Sheet("report.xlsx").InnerText);

            // The PDF keeps text as literal strings drawn with Tj, so names can be found in the
            // Latin-1 read; the Printed for line appears here but not in HTML.
            Assert.True(_r.ExportToPDF(Out("report.pdf")));
            string pdf = Latin1(Out("report.pdf"));
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("(Luis Garcia) Tj", pdf);
            Assert.Contains("(Printed for Example Ltd) Tj", pdf);
            Assert.DoesNotContain("Printed for", Html());

            // Save writes the prepared report as text that still holds the data values.
            Assert.True(_r.Save(Out("report.fpx")));
            Assert.Contains("Luis Garcia", File.ReadAllText(Out("report.fpx")));
        }

        /// <summary>
        /// ShowPrepared blocks in a message loop until its window closes, so the test arranges the
        /// close before making the call.
        /// </summary>
        [Fact]
        public void ShowPrepared()
        {
            Assert.True(_r.LoadTemplate(_template));
            Assert.True(_r.Generate(Data()));
            Assert.True(_r.Save(Out("report.fpx")));
            string shown = null;
            EventHandler closeSoon = null;
            // Application.Idle fires once the loop started by ShowPrepared is running; the handler
            // removes itself so only one timer is armed.
            closeSoon = (s, e) =>
            {
                Application.Idle -= closeSoon;
                // A WinForms timer ticks on the UI thread half a second later, where the forms may
                // be closed.
                Timer timer = new Timer { Interval = 500 };
                timer.Tick += (s2, e2) =>
                {
                    timer.Dispose();
                    // ToList copies OpenForms first, because closing a form changes that
                    // collection while it is being walked; shown keeps the type name of the last
                    // form closed.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown = f.GetType().Name;
                        f.Close();
                    }
                };
                timer.Start();
            };
            Application.Idle += closeSoon;
            // The call returns only after the timer has closed the window, so shown is set by
            // then.
            Assert.True(_r.ShowPrepared(Out("report.fpx")), _r.GetLastError());
            Assert.Equal("Preview", shown);
            // ShowPrepared disposed the report: loading the same template again reads it anew.
            Assert.True(_r.LoadTemplate(_template));
            Assert.Equal(new[] { "_Employees" }, _r.GetDataSources());

            // Nothing prepared: the window closes itself and the reason is kept.
            Assert.False(new FastReports().ShowPrepared());
        }

        /// <summary>
        /// SetCustom and ClearFields come before the fields are added; the added fields then
        /// redefine the data source's field types.
        /// </summary>
        [Fact]
        public void CustomTable()
        {
            Assert.True(_r.LoadTemplate(_template));
            _r.SetCustom(true);
            _r.ClearFields();
            _r.AddCustomField("Name", "Employee", 0);
            _r.AddCustomField("Age", "Age", 1);
            _r.AddCustomField("Salary", "Salary", 2);
            _r.AddCustomField("Hired", "Hired on", 3);
            _r.AddCustomField("Bonus", "Bonus", 4);
            // The first group gets index 0; the second group's returned index is handed to
            // AddCustomSubCount.
            Assert.Equal(0, _r.AddCustomGroup(true, true));
            _r.AddCustomSubCount(_r.AddCustomGroup(true, false), 2);
            Assert.Equal(new[] { "System.String", "System.Int32", "System.Decimal", "System.DateTime", "System.Decimal" },
                _r.GetDataFields("_Employees").Select(f => f._type.Split(' ')[0]));

            Assert.True(_r.Generate(Data()), _r.GetLastError());
            // Captions given to AddCustomField head the columns, and Position, which was not
            // added, is not printed.
            string html = Html();
            Assert.Contains(">Hired on<", html);
            Assert.Contains(">Employee<", html);
            Assert.Contains(">34<", html);
            Assert.DoesNotContain(">Engineer<", html);
        }

        // Margins left:top:right:bottom apply to the PDF only; the template keeps its own (10 mm).
        [Theory]
        [InlineData("20:15:20:15", "56.69")]
        [InlineData("abc:15:20:15", "28.35")]
        [InlineData("20:15", "28.35")]
        [InlineData("", "28.35")]
        public void ExportToPDF_Margins(string margins, string left)
        {
            Assert.True(_r.LoadTemplate(_template));
            // Only four numeric parts are used: a non-number or too few parts leave the PDF on the
            // template's 10 mm.
            _r.SetTemlateParameter("Margins", margins);
            Assert.True(_r.Generate(Data()));
            Assert.True(_r.ExportToPDF(Out("report.pdf")));
            // The regex takes the x offset of the Td that places the Example Ltd text, in points:
            // 20 mm is 20 / 25.4 × 72 = 56.69, and the template's 10 mm gives 28.35.
            Assert.Equal(left, Regex.Match(Latin1(Out("report.pdf")), @"([\d.]+) [\d.]+ Td \(Example Ltd").Groups[1].Value);
            // Setting the name rewrites the template file, and the assert then shows the Margins
            // parameter never reached its page margins.
            _r.SetTemplateName("Custom Table");
            Assert.Contains("LeftMargin=\"10\" TopMargin=\"10\" RightMargin=\"10\" BottomMargin=\"10\"", File.ReadAllText(_template));
        }

        [Theory]
        [InlineData("Custom Table", true)]
        [InlineData("Staff", false)]
        public void ExportToHTMLFile_HeaderFontFromFormat_OnlyForCustomTable(string name, bool styled)
        {
            Assert.True(_r.LoadTemplate(_template));
            // Only the template named Custom Table takes the header font and colour from its
            // format in HTML output; the same file under another name gets none.
            _r.SetTemplateName(name);
            Assert.True(_r.ExportToHTMLFile(Data(), Out("report.html"), false));
            Assert.Equal(styled, File.ReadAllText(Out("report.html")).Contains("italic bold 16pt 'Courier New';color:#1F3864"));
        }

        [Theory]
        [InlineData("Name DESC", true)]
        [InlineData("", false)]
        public void ExportToHTMLFile_SetSorting(string sorting, bool descending)
        {
            Assert.True(_r.LoadTemplate(_template));
            _r.SetSorting(sorting);
            Assert.True(_r.ExportToHTMLFile(Data(), Out("report.html"), false));
            string html = File.ReadAllText(Out("report.html"));
            // An empty sorting keeps the data order, in which Anna Berg comes before Luis Garcia.
            Assert.Equal(descending, html.IndexOf("Luis Garcia") < html.IndexOf("Anna Berg"));
        }

        [Theory]
        [InlineData("", null)]
        [InlineData("<Parameter Name=\"Copies\" DataType=\"System.Int32\" Value=\"1\" />", 0)]
        public void GetTemlateParameters_NullWithoutParameters_EmptyWithoutStringOnes(string parameters, int? count)
        {
            // A dictionary with no parameters gives null, and one whose only parameter is an Int32
            // gives an empty array; ?.Length turns the null into a null count.
            File.WriteAllText(Out("plain.frx"), "<Report><Dictionary>" + parameters + "</Dictionary></Report>");
            Assert.True(_r.LoadTemplate(Out("plain.frx")));
            Assert.Equal(count, _r.GetTemlateParameters()?.Length);
        }

        // A Cyrillic name with an amount that prints with a group separator.
        const string Russian = "<Data><_Employees><Name>Лебедев Олег</Name><Position>Инженер</Position><Salary>1250.75</Salary></_Employees></Data>";

        [Fact]
        public void ExportToPDF_CyrillicText()
        {
            Assert.True(_r.LoadTemplate(_template));
            Assert.True(_r.Generate(Data(Russian)), _r.GetLastError());
            Assert.True(_r.ExportToPDF(Out("report.pdf")));
            // Code page 1251 turns the one-byte codes in the PDF strings back into Cyrillic
            // letters.
            string pdf = File.ReadAllText(Out("report.pdf"), Encoding.GetEncoding(1251));
            Assert.Contains("(Лебедев Олег) Tj", pdf);
            Assert.Contains("(Printed for Example Ltd) Tj", pdf);
            // Л (203), Ё (168) and ё (184) are named for the reader in each font's encoding, and Л takes room.
            Assert.Matches(@"/Differences \[168 /afii10023 184 /afii10071 192 (/afii\d+ ){11}/afii10029 ", pdf);
            // With FirstChar 32, the 172nd width belongs to code 32 + 171 = 203, Л, and must not
            // start with 0; likewise 192 plus eleven names puts /afii10029 at 203.
            Assert.Matches(@"/FirstChar 32 /LastChar 255 /Widths \[(\d+ ){171}[1-9]", pdf);
        }

        [Fact]
        public void Generate_MissingAndEmptyNumbers_PrintEmpty()
        {
            Assert.True(_r.LoadTemplate(_template));
            // A row without the amount and a row with an empty one.
            Assert.True(_r.Generate(Data("<Data><_Employees><Name>Ёлкина Анна</Name></_Employees><_Employees><Name>Жуков Иван</Name><Salary/></_Employees></Data>")), _r.GetLastError());
            Assert.True(_r.ExportToExcel(Out("report.xlsx")));
            // The last two sheet rows are the two data rows, each with three cells, where the
            // absent Position and the missing or empty Salary come out as empty text, not 0.
            var rows = Sheet("report.xlsx").Descendants<Xl.Row>().ToList();
            Assert.Equal(new[] { "Ёлкина Анна", "", "" }, rows[rows.Count - 2].Elements<Xl.Cell>().Select(c => c.InnerText));
            Assert.Equal(new[] { "Жуков Иван", "", "" }, rows[rows.Count - 1].Elements<Xl.Cell>().Select(c => c.InnerText));
        }

        [Fact]
        public void ExportToExcel_FormattedAmountIsNumber()
        {
            Assert.True(_r.LoadTemplate(_template));
            Assert.True(_r.Generate(Data(Russian)), _r.GetLastError());
            Assert.True(_r.ExportToExcel(Out("report.xlsx")));
            // In SpreadsheetML a cell with no DataType is numeric, so the amount is stored as the
            // plain number 1250.75, not as the text the report prints.
            Assert.Contains(Sheet("report.xlsx").Descendants<Xl.Cell>(), c => c.DataType == null && c.CellValue.Text == "1250.75");
        }

        // Bad XML fails in reading; a value the column's type cannot take fails in preparing.
        [Theory]
        [InlineData("<Data><_Employees>")]
        [InlineData("<Data><_Employees><Name>X</Name><Salary>abc</Salary></_Employees></Data>")]
        public void Generate_BadData_GivesFalseAndReason(string xml)
        {
            Assert.True(_r.LoadTemplate(_template));
            Assert.False(_r.Generate(Data(xml)));
            Assert.NotEmpty(_r.GetLastError());
        }
    }
}
