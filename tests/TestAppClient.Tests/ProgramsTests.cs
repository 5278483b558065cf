/*
 * Runs the client programs end to end against a local data service and checks what they print and
 * the files they write. One DataServiceFixture per test class starts the service on a free
 * loopback port. ProgramRunner.Main writes an app.config pointing ApiLink at that URL, loads the
 * program into a fresh AppDomain whose working directory is the test's temp folder, and feeds it
 * scripted console input. The tests then read back export.xlsx through ExportRows, or read the CSV
 * files directly.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;

namespace TestAppClient.Tests
{
    /// <summary>
    /// The data-service stand-in on a free 127.0.0.1 port, shared by the program tests.
    /// </summary>
    public sealed class DataServiceFixture : IDisposable
    {
        public readonly string Url;
        private readonly DataService.Server server;

        public DataServiceFixture()
        {
            // Binding to port 0 makes the OS pick an unused port. The listener is stopped right
            // away so the server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new DataService.Server(port);
            Url = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    /// <summary>
    /// Runs a program's Main in its own domain, whose configuration file sets ApiLink, with the
    /// given console input; input that runs out throws instead of looping.
    /// </summary>
    public class ProgramRunner : MarshalByRefObject
    {
        /// <summary>
        /// Reading past the end throws rather than returning null. A program that asks for more
        /// input than the script holds then fails the test instead of spinning on null.
        /// </summary>
        class Script : StringReader
        {
            public Script(string s) : base(s) { }
            public override string ReadLine() => base.ReadLine() ?? throw new EndOfStreamException("input used up");
        }

        /// <summary>
        /// Runs inside the created AppDomain. Console's reader and writer are static state, which
        /// is per domain, so redirecting them here does not touch the test runner's console.
        /// </summary>
        public string Run(string assembly, string input)
        {
            var output = new StringWriter();
            Console.SetIn(new Script(input));
            Console.SetOut(output);
            try
            {
                // The entry point is looked up as a non-public static Main on the type named
                // assembly + ".Program" and called with an empty argument array. Any other
                // exception from Main, including EndOfStreamException from Script, reaches the
                // caller wrapped in TargetInvocationException.
                Assembly.Load(assembly).GetType(assembly + ".Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            catch (TargetInvocationException e) when (e.InnerException is Win32Exception)
            {
                // Process.Start("export.xlsx") finds no viewer under Mono.
            }
            return output.ToString();
        }

        /// <summary>
        /// The domain's ConfigurationFile is the app.config written to workDir, so the program's
        /// ApiLink setting resolves to apiLink. ApplicationBase stays the test directory so the
        /// program assemblies can be found.
        /// </summary>
        public static string Main(string assembly, string apiLink, string input, string workDir)
        {
            string config = Path.Combine(workDir, "app.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"ApiLink\" value=\"" + apiLink + "\" /></appSettings></configuration>");
            var domain = AppDomain.CreateDomain(assembly, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            string cwd = Environment.CurrentDirectory;
            try
            {
                // Relative paths such as export.xlsx and the CSV names resolve against the
                // process-wide current directory. It is switched to workDir for the run and
                // restored in finally.
                Environment.CurrentDirectory = workDir;
                // ProgramRunner derives from MarshalByRefObject, so this is a proxy and Run
                // executes in the new domain.
                var runner = (ProgramRunner)domain.CreateInstanceAndUnwrap(typeof(ProgramRunner).Assembly.FullName, typeof(ProgramRunner).FullName);
                return runner.Run(assembly, input);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                AppDomain.Unload(domain);
            }
        }
    }

    public class ProgramsTests : IClassFixture<DataServiceFixture>, IDisposable
    {
        private readonly string url;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random temp directory,
        /// which Dispose deletes recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramsTests(DataServiceFixture service)
        {
            url = service.Url;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Asserts the workbook passes Open XML validation and has a single sheet named data. Each
        /// row comes back as CellReference=InnerText strings, with columns that have no cell
        /// omitted. bold is true for a row only if every cell's font, reached through StyleIndex,
        /// then CellFormat, then FontId, has a Bold element.
        /// </summary>
        private string[][] ExportRows(out bool[] bold)
        {
            using (var doc = SpreadsheetDocument.Open(Path.Combine(dir, "export.xlsx"), false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(doc));
                var styles = doc.WorkbookPart.WorkbookStylesPart.Stylesheet;
                Assert.Equal("data", doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single().Name);
                var rows = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().ToArray()).ToArray();
                bold = rows.Select(r => r.All(c => styles.Fonts.Elements<Font>().ElementAt((int)styles.CellFormats.Elements<CellFormat>().ElementAt((int)c.StyleIndex.Value).FontId.Value).Bold != null)).ToArray();
                return rows.Select(r => r.Select(c => c.CellReference + "=" + c.InnerText).ToArray()).ToArray();
            }
        }

        [Fact]
        public void ExportsMeasuredDatasetWithBoldHeaderAndOneRowPerRowId()
        {
            // Input lines are consumed in order: publication 2, dataset 21, then 101.
            string output = ProgramRunner.Main("TestAppClient", url, "2\n21\n101\n", dir);

            Assert.Contains("All Done. Data stored to export.xlsx", output);
            var rows = ExportRows(out var bold);
            Assert.Equal(new[] { "A1=Дата", "C1=до 1 года", "D1=свыше 1 года" }, rows[0]);
            Assert.Equal(new[] { "A2=44562", "C2=9.87", "D2=9.95" }, rows[1]);
            Assert.Equal(new[] { "A3=44927", "C3=9.64", "D3=10.54" }, rows[2]);
            Assert.Equal(new[] { true, false, false }, bold);
        }

        [Fact]
        public void WritesThreeCsvFilesOfJoinedRowsIn1251()
        {
            // Empty input means any console read makes Script throw and fails the test.
            ProgramRunner.Main("TestAppClientNew", url, "", dir);

            var enc = Encoding.GetEncoding(1251);
            string header = "\"отчетная дата\";\"периодичность\";\"наименование показателя\";\"наименование первого разреза\";\"наименование второго разреза\";\"значение наблюдения\";\"наименование единицы измерения\"";
            var category = File.ReadAllLines(Path.Combine(dir, "categoryNew.csv"), enc);
            var data = File.ReadAllLines(Path.Combine(dir, "data.csv"), enc);
            var data2 = File.ReadAllLines(Path.Combine(dir, "data2.csv"), enc);

            Assert.Equal(5, category.Length);
            Assert.Equal(new object[] { header, 7, header, 13 }, new object[] { data[0], data.Length, data2[0], data2.Length });
            // Decimals concatenated here use the test thread's current culture for the separator.
            Assert.Equal("\"01.01.2021\";\"Годовая\";\"Денежный агрегат М2\";;;" + 58651.1m + ";\"млрд руб.\"", data[1]);
            Assert.Contains("\"01.01.2022\";\"Годовая\";\"Средневзвешенные ставки по депозитам\";\"свыше 1 года\";\"нефинансовых организаций\";" + 7.32m + ";\"% годовых\"", data2);
        }

        [Theory]
        [InlineData("abc\n2\n22\n")]   // publication id not a number
        [InlineData("3\n2\n22\n")]     // inactive publication
        [InlineData("99\n2\n22\n")]    // unknown publication
        [InlineData("2\nx\n22\n")]     // dataset id not a number
        [InlineData("2\n11\n22\n")]    // dataset of another publication
        public void WrongInputIsRefusedAndAskedAgain(string input)
        {
            string output = ProgramRunner.Main("TestAppClient", url, input, dir);

            // Trim drops a trailing '\r' left by splitting on '\n'. Exactly one Error... line
            // shows the bad value was rejected once, and the valid retry then ran to completion.
            Assert.Single(output.Split('\n'), l => l.Trim() == "Error...");
            Assert.Contains("All Done.", output);
        }

        [Fact]
        public void MissingValueLeavesEmptyCellUnderItsHeader()
        {
            ProgramRunner.Main("TestAppClient", url, "2\n22\n", dir);

            // With publication 2 and dataset 22, D3 is present but empty, so its value is blank
            // while column D still holds that header's data.
            Assert.Equal(new[] { "A3=44927", "C3=7.21", "D3=" }, ExportRows(out _)[2]);
        }

        [Fact]
        public void MeasureWithoutDataWritesNoFile()
        {
            string output = ProgramRunner.Main("TestAppClient", url, "2\n21\n555\n", dir);

            Assert.Contains("Ошибка, данных не найдено", output);
            Assert.False(File.Exists(Path.Combine(dir, "export.xlsx")));
        }
    }
}
