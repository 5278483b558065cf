/*
 * Drives the Reporter library's FastReports implementation on a copy of a report template. It
 * reads and edits the template's name, description, data sources and parameters, then generates
 * the report from an XML file passed as a COM IStream. The report is exported to HTML, Excel and
 * PDF, saved as a prepared file and shown in a preview, and the same steps are repeated with a
 * custom table layout. DataStream wraps a byte array as a read-only IStream. Data gives a fresh
 * stream positioned at the start for each call, so no generate or export call receives a stream
 * already read to its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;
using System.Text;
using System.Windows.Forms;
using Reporter;

namespace ReporterExample
{
    /// <summary>
    /// The part a COM client plays: an IStream over the XML data, handed to the Reporter library.
    /// </summary>
    public class DataStream : IStream
    {
        readonly MemoryStream _stream;

        public DataStream(byte[] data)
        {
            _stream = new MemoryStream(data);
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // n drops below cb near the end of the data and is 0 once the end is reached.
            int n = _stream.Read(pv, 0, cb);
            // IStream allows pcbRead to be a null pointer, so the count is only written when a
            // location is given.
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, n);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Type 2 is STGTY_STREAM. grfStatFlag is ignored, so no name is ever returned, only
            // the length.
            pstatstg = new STATSTG { cbSize = _stream.Length, type = 2 };
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
        /// <summary>
        /// The STREAM_SEEK_SET, CUR and END values 0, 1 and 2 match SeekOrigin.Begin, Current and
        /// End, so the cast maps them directly.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { _stream.Seek(dlibMove, (SeekOrigin)dwOrigin); }
        public void SetSize(long libNewSize) { throw new NotSupportedException(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        /// <summary>
        /// Nothing can be written to this stream, so Commit and Revert have nothing to do.
        /// </summary>
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }

    class Program
    {
        /// <summary>
        /// Set in Main before any call to Data.
        /// </summary>
        static string _dataFile;

        static IStream Data()
        {
            return new DataStream(File.ReadAllBytes(_dataFile));
        }

        static void Show(string what, object result, string file = null)
        {
            Console.WriteLine(what + ": " + result + (file != null ? " -> " + file + " (" + new FileInfo(file).Length + " bytes)" : ""));
        }

        static int Main(string[] args)
        {
            // Made absolute so the file paths printed by Show are complete.
            string outDir = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(outDir);
            _dataFile = Path.Combine(baseDir, "employees.xml");
            // The setters save into the template, so the example works on a copy in the output folder.
            string template = Path.Combine(outDir, "CustomTable.frx");
            File.Copy(Path.Combine(baseDir, "CustomTable.frx"), template, true);
            // ShowPrepared blocks until the preview window closes: close it after it has shown.
            Application.Idle += CloseWindowsSoon;
            IReporter r = new FastReports();

            Console.WriteLine("== Template");
            // C# evaluates operands left to right, so LoadTemplate runs before GetLastError reads
            // the error it left.
            Show("LoadTemplate(missing.frx)", r.LoadTemplate(Path.Combine(outDir, "missing.frx")) + ", " + r.GetLastError());
            Show("LoadTemplate(CustomTable.frx)", r.LoadTemplate(template));
            Show("GetTemplatePath", r.GetTemplatePath());
            Show("GetTemplateName", r.GetTemplateName());
            Show("GetTemplateDescription", r.GetTemplateDescription());
            r.SetTemplateName("Custom Table");
            r.SetTemplateDescription("Staff list, edited by the example");
            Show("GetTemplateDescription after SetTemplateDescription", r.GetTemplateDescription());
            Show("GetDataSources", string.Join(", ", r.GetDataSources()));
            Show("GetDataFields(_Employees)", string.Join(", ", r.GetDataFields("_Employees").Select(f => f._index + ":" + f._name + " (" + f._type + ")")));
            r.SetTemlateParameter("Company", "Northwind Example Ltd");
            foreach (Parameter p in r.GetTemlateParameters())
                Console.WriteLine("  parameter " + p._name + " = \"" + p._value + "\" (" + p._description + ")");

            Console.WriteLine("== Generate and export");
            // The unclosed elements make the XML invalid. GetLastError is read after Generate by
            // the same left-to-right rule.
            Show("Generate(bad XML)", r.Generate(new DataStream(Encoding.UTF8.GetBytes("<Data><_Employees>"))) + ", " + r.GetLastError());
            Show("Generate(employees.xml)", r.Generate(Data()));
            string html;
            bool ok = r.ExportToHTML(Data(), out html);
            Show("ExportToHTML", ok + ", " + html.Length + " characters");
            r.SetSorting("Name DESC");
            string file = Path.Combine(outDir, "sorted.html");
            Show("ExportToHTMLFile(sorted by Name DESC)", r.ExportToHTMLFile(Data(), file, false), file);
            // The empty string replaces "Name DESC" before the next export, so only sorted.html
            // uses that order.
            r.SetSorting("");
            file = Path.Combine(outDir, "paged.html");
            Show("ExportToHTMLFile(paging)", r.ExportToHTMLFile(Data(), file, true), file);
            file = Path.Combine(outDir, "report.xlsx");
            // Unlike the HTML exports, ExportToExcel and ExportToPDF are given no data stream.
            Show("ExportToExcel", r.ExportToExcel(file), file);
            file = Path.Combine(outDir, "report.pdf");
            Show("ExportToPDF", r.ExportToPDF(file), file);
            file = Path.Combine(outDir, "report.fpx");
            Show("Save", r.Save(file), file);
            // Opens the file Save just wrote. The call blocks until CloseWindowsSoon closes the
            // preview.
            ok = r.ShowPrepared(file);
            Show("ShowPrepared(report.fpx)", ok + (ok ? "" : ", " + r.GetLastError()));

            Console.WriteLine("== Custom table");
            // Reloaded from the copy that the setters above saved into, before switching to the
            // custom layout.
            Show("LoadTemplate(CustomTable.frx)", r.LoadTemplate(template));
            r.SetCustom(true);
            r.ClearFields();
            r.AddCustomField("Name", "Employee", 0);
            r.AddCustomField("Age", "Age", 1);
            r.AddCustomField("Salary", "Salary", 2);
            r.AddCustomField("Hired", "Hired on", 3);
            r.AddCustomField("Bonus", "Bonus", 4);
            int root = r.AddCustomGroup(true, true);
            // The returned group number is what AddCustomSubCount takes as its first argument.
            int group = r.AddCustomGroup(true, false);
            r.AddCustomSubCount(group, 2);
            Show("AddCustomGroup(root, group)", root + ", " + group);
            Show("GetDataFields(_Employees)", string.Join(", ", r.GetDataFields("_Employees").Select(f => f._name + " (" + f._type + ")")));
            Show("Generate(employees.xml)", r.Generate(Data()));
            file = Path.Combine(outDir, "custom.html");
            Show("ExportToHTMLFile(custom)", r.ExportToHTMLFile(Data(), file, false), file);
            file = Path.Combine(outDir, "custom.xlsx");
            Show("ExportToExcel(custom)", r.ExportToExcel(file), file);
            return 0;
        }

        static void CloseWindowsSoon(object sender, EventArgs e)
        {
            // System.Windows.Forms.Timer ticks on the UI thread, which is the thread allowed to
            // close the forms.
            Timer timer = new Timer { Interval = 1500 };
            timer.Tick += (s, a) =>
            {
                // Disposed on its first tick, so the forms are closed once, 1500 ms after the
                // timer starts.
                timer.Dispose();
                // Closing a form removes it from OpenForms, so the forms are copied to a list
                // first. Enumerating the live collection while it changes would throw
                // InvalidOperationException.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    Console.WriteLine("  closing window \"" + f.Text + "\"");
                    f.Close();
                }
            };
            // Idle is raised repeatedly while a message loop runs, such as the preview's. Removing
            // the handler on the first call keeps it from starting a new timer each time.
            Application.Idle -= CloseWindowsSoon;
            timer.Start();
        }
    }
}
