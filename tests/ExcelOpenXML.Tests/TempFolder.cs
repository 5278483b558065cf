using System;
using System.IO;
using System.Linq;
using ExcelOpenXML;
using Xunit;

namespace ExcelOpenXML.Tests
{
    /// <summary>
    /// A temp folder per test class, and workbooks written through the library into it.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "ExcelOpenXML.Tests." + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Creates a workbook with one sheet "Data", lets fill write it, saves it and opens it again
        /// through Open with that sheet selected.
        /// </summary>
        protected OpenXmlDocument WriteAndOpen(Action<IOpenXmlWorksheet> fill)
        {
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".xlsx");
            var doc = new OpenXmlDocument();
            Assert.True(doc.Create(path));
            fill(doc.AddWorksheet("Data"));
            string error;
            Assert.True(doc.Save(out error), error);

            var read = new OpenXmlDocument();
            Assert.True(read.Open(path, out error), error);
            read.SetSheetName("Data");
            return read;
        }

        protected static string[] Cells(IOpenXmlRow row, bool withType = false)
        {
            IOpenXmlCellList cells = row.GetCells();
            return Enumerable.Range(0, cells.GetCount()).Select(i => cells.GetByIndex(i))
                .Select(c => withType ? c.GetValue() + ":" + c.GetCellType() : c.GetValue()).ToArray();
        }

        /// <summary>
        /// Header row Name, Born, Pay, Ok, Qty, Note, then two data rows; Note turns to text in the
        /// second one.
        /// </summary>
        protected static void TypedSheet(IOpenXmlWorksheet sheet)
        {
            string[] headings = { "Name", "Born", "Pay", "Ok", "Qty", "Note" };
            for (int i = 0; i < headings.Length; i++)
            {
                sheet.AddColumn(headings[i], OpenXmlDocument.ColumnNameFromIndex((uint)i + 1));
            }
            IOpenXmlRow header = sheet.AddRow();
            foreach (string letter in sheet.ColumnMapping().Keys)
            {
                header.AddCell(letter, true);
            }
            foreach (string note in new[] { "", "n/a" })
            {
                IOpenXmlRow row = sheet.AddRow();
                row.AddNewCell().SetStringValue("Ann", true);
                row.AddNewCell().SetDateValue(new DateTime(1985, 3, 14).ToOADate());
                row.AddNewCell().SetCurrencyValue(5200.5);
                row.AddNewCell().SetBooleanValue(true);
                row.AddNewCell().SetNumberValue(42);
                if (note == "")
                {
                    row.AddNewCell().SetNumberValue(7);
                }
                else
                {
                    row.AddNewCell().SetStringValue(note);
                }
            }
        }
    }
}
