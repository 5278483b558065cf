/*
 * Builds a small staff workbook with a chart through the ExcelOpenXML library, reads it back,
 * checks that a missing file and a non-workbook file both fail to open, and fills a copied Word
 * form. Main runs these in order, and each later step depends on the earlier ones: the read only
 * runs if the write succeeded, and the form only runs if both did. The exit code is 0 when every
 * step returns true and 1 otherwise. The two failed opens are only printed and do not change the
 * exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ExcelOpenXML;

namespace ExcelOpenXMLExample
{
    /// <summary>
    /// Does a COM client's part for what the library does: writes a workbook with a chart, reads it
    /// back, tries a missing and a broken file, and fills the Word form template shipped beside
    /// this program. Files go to the folder given as the first argument, else the current one.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            Directory.CreateDirectory(folder);

            string workbook = Path.Combine(folder, "example.xlsx");
            // && short-circuits, so a failed Create or Save skips ReadWorkbook and leaves ok
            // false.
            bool ok = WriteWorkbook(workbook) && ReadWorkbook(workbook);

            string broken = Path.Combine(folder, "broken.xlsx");
            // Plain text under an .xlsx name, so Open is given a file that is not a package at
            // all.
            File.WriteAllText(broken, "not a workbook");
            foreach (string path in new[] { Path.Combine(folder, "missing.xlsx"), broken })
            {
                string error;
                bool opened = new OpenXmlDocument().Open(path, out error);
                Console.WriteLine("Open {0}: {1}, error: {2}", Path.GetFileName(path), opened, error);
            }

            // Also short-circuited: when ok is false, FillForm never runs and Main returns 1.
            return ok && FillForm(Path.Combine(folder, "form.docx")) ? 0 : 1;
        }

        private static bool WriteWorkbook(string path)
        {
            IOpenXmlDocument doc = new OpenXmlDocument();
            if (!doc.Create(path))
            {
                Console.WriteLine("Create {0} failed", path);
                return false;
            }

            IOpenXmlWorksheet sheet = doc.AddWorksheet("Staff");
            string[] headings = { "Name", "Title", "Born", "Salary", "Bonus", "Active", "Hours" };
            for (int i = 0; i < headings.Length; i++)
            {
                // i is zero-based, so the first heading goes to column index 1. AddColumn turns
                // those letters back into a number for the column's Min and Max.
                sheet.AddColumn(headings[i], OpenXmlDocument.ColumnNameFromIndex((uint)i + 1));
            }

            IOpenXmlRow header = sheet.AddRow();
            // The keys are the column letters added above, one per heading. With bHeader true,
            // AddCell writes that column's heading into the cell as a shared string.
            foreach (string letter in sheet.ColumnMapping().Keys)
            {
                header.AddCell(letter, true).SetStyle(14);
            }

            object[][] staff =
            {
                new object[] { "Ann Lee", "Engineer", new DateTime(1985, 3, 14), 5200.5, 0.1, true, 38.5 },
                new object[] { "Bob Stone", "Analyst", new DateTime(1990, 11, 2), 4100.0, 0.05, false, 40.0 },
                new object[] { "Ann Lee", "Manager", new DateTime(1978, 7, 30), 7300.25, 0.15, true, 42.0 }
            };
            // AddRow numbers rows one past those already present, so the header is row 1 and these
            // three people fill rows 2 to 4.
            foreach (object[] person in staff)
            {
                // Each AddNewCell takes the column after the row's last cell: A in the empty row,
                // then B and so on. The seven values therefore land in A to G, in the order of the
                // headings.
                IOpenXmlRow row = sheet.AddRow();
                row.AddNewCell().SetStringValue((string)person[0], true);
                row.AddNewCell().SetStringValue((string)person[1]);
                // Dates are stored as OLE Automation serial numbers, so the cell holds a plain
                // double.
                row.AddNewCell().SetDateValue(((DateTime)person[2]).ToOADate());
                row.AddNewCell().SetCurrencyValue((double)person[3]);
                row.AddNewCell().SetPercentageValue((double)person[4]);
                row.AddNewCell().SetBooleanValue((bool)person[5]);
                row.AddNewCell().SetNumberValue((double)person[6]);
                Console.WriteLine("Wrote row: {0}", string.Join(" | ", person));
            }

            // This becomes row 5, the row the Merged message prints as staff.Length + 2 = 5.
            IOpenXmlRow total = sheet.AddRow();
            IOpenXmlCell first = total.AddCell("A");
            first.SetStringValue(staff.Length + " people on the staff list");
            // Only A and C exist in this row, and C is added after A to keep column order. The
            // merge reference is then "A5:C5".
            sheet.MergeCells(first, total.AddCell("C"));
            Console.WriteLine("Merged A{0}:C{0}", staff.Length + 2);

            IOpenXmlWorksheet chartSheet = doc.AddWorksheet("Chart", true);
            // 1 is the Column direction, so BuildChart puts the category axis at the bottom and
            // the value axis on the left. Each call below rebuilds the chart, so the setters can
            // come in any order.
            chartSheet.AddBarChart(1);
            // The int goes through AddChartDoubleData, so all four values are stored as doubles
            // and the chart gets a point count of 4.
            chartSheet.AddChartIntData("North", 120);
            chartSheet.AddChartDoubleData("South", 95.5);
            chartSheet.AddChartIntData("East", 143);
            chartSheet.AddChartDoubleData("West", 87.25);
            chartSheet.SetChartTitle("Sales by region");
            chartSheet.SetLegendPosition(0);
            // Labels on, showing the value only, with no region name and no percentage.
            chartSheet.SetLabelOptions(true, true, false, false);
            Console.WriteLine("Chart 'Sales by region': North 120, South 95.5, East 143, West 87.25; legend at the bottom, values shown");

            string error;
            bool saved = doc.Save(out error);
            Console.WriteLine("Saved {0}: {1} {2}", path, saved, error);
            return saved;
        }

        private static bool ReadWorkbook(string path)
        {
            IOpenXmlDocument doc = new OpenXmlDocument();
            string error;
            if (!doc.Open(path, out error))
            {
                Console.WriteLine("Open {0} failed: {1}", path, error);
                return false;
            }

            IOpenXmlSheetList sheets = doc.GetSheetList();
            for (int i = 0; i < sheets.GetCount(); i++)
            {
                Console.WriteLine("Sheet {0}: {1}", i, sheets.GetByIndex(i).GetName());
            }

            // Set before GetColumnInfo and GetRows, neither of which takes a sheet argument.
            doc.SetSheetName("Staff");
            foreach (bool headerRow in new[] { true, false })
            {
                IOpenXmlColumnList columns = doc.GetColumnInfo(headerRow);
                var names = new List<string>();
                for (int i = 0; i < columns.GetCount(); i++)
                {
                    names.Add(columns.GetByIndex(i).GetName() + ":" + columns.GetByIndex(i).GetColumnType());
                }
                Console.WriteLine("Columns (header row {0}): {1}", headerRow, string.Join(", ", names));
            }

            IOpenXmlRowlList rows = doc.GetRows();
            for (int r = 0; r < rows.GetCount(); r++)
            {
                // GetCells resolves shared strings to their text. For row 5 it also gives a blank
                // for B, between A and C.
                IOpenXmlCellList cells = rows.GetByIndex(r).GetCells();
                var values = new List<string>();
                for (int c = 0; c < cells.GetCount(); c++)
                {
                    values.Add(cells.GetByIndex(c).GetValue() + " (" + cells.GetByIndex(c).GetCellType() + ")");
                }
                // Rows are numbered from 1 so the printout matches the sheet rows, with the
                // heading row as row 1.
                Console.WriteLine("Read row {0}: {1}", r + 1, string.Join(" | ", values));
            }

            Console.WriteLine("Shared string 0: {0}; style 1 is a date: {1}; style 2 is currency: {2}",
                doc.GetSharedString(0), doc.IsDate(1), doc.IsCurrency(2));
            return true;
        }

        private static bool FillForm(string path)
        {
            // The copy overwrites any earlier form.docx, so all edits go to the copy and the
            // template beside the program is left unchanged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FormTemplate.docx"), path, true);

            IOpenXMLWordDocument form = new OpenXmlWordDoc();
            string error;
            if (!form.Open(path, out error))
            {
                Console.WriteLine("Open {0} failed: {1}", path, error);
                return false;
            }

            form.SetFieldText("Field");
            string[][] records =
            {
                new[] { "Ann Lee", "Engineer", "E-1001", "Promotion", "Annual review", "Carl Berg", "Dana Fox", "Team lead", "Head of R&D", "E-0007", "E-0002", "Effective next month." },
                new[] { "Bob Stone", "Analyst", "E-1002", "Transfer", "Reorganisation", "Eve Hart", "Finn Gray", "Controller", "CFO", "E-0011", "E-0003", "Moves to finance." }
            };
            foreach (string[] record in records)
            {
                form.SetName(record[0]);
                form.SetTitle(record[1]);
                form.SetEmpoyeerID(record[2]);
                form.SetAction(record[3]);
                form.SetReason(record[4]);
                form.SetSupervisorOldName(record[5]);
                form.SetSupervisorName(record[6]);
                form.SetSupervisorOldTitle(record[7]);
                form.SetSupervisorTitle(record[8]);
                form.SetSupervisorOldID(record[9]);
                form.SetSupervisorID(record[10]);
                form.SetCommentText(record[11]);
                form.AddFields("Title", "Associate", record[1]);
                // Only Bob Stone's record has the action "Transfer", so his page gets "Finance"
                // and Ann Lee's gets "Operations".
                form.AddFields("Department", "Operations", record[3] == "Transfer" ? "Finance" : "Operations");
                form.AddNewPage();
                // EmptyFieldsTable runs after AddNewPage and before the next record's two
                // AddFields calls.
                form.EmptyFieldsTable();
                Console.WriteLine("Form page: {0}, {1}, {2}, 2 changed fields", record[0], record[1], record[3]);
            }

            // Save reports success only as a bool, unlike the workbook's Save, which also returns
            // error text.
            bool saved = form.Save();
            Console.WriteLine("Saved {0}: {1}", path, saved);
            return saved;
        }
    }
}
