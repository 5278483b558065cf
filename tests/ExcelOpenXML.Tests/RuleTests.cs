/*
 * These tests pin down the rules the reading side follows, each on a small workbook written and
 * reopened through WriteAndOpen. They cover how column names and type codes are chosen, which
 * style indexes count as date or currency, that repeated shared strings are stored once, and that
 * missing cells come back as blanks.
 */
using System.Linq;
using ExcelOpenXML;
using Xunit;

namespace ExcelOpenXML.Tests
{
    /// <summary>
    /// The rules those uses rest on: type codes, style checks, shared strings and gap filling.
    /// </summary>
    public class RuleTests : TempFolder
    {
        [Theory]
        [InlineData(true, "Name,Born,Pay,Ok,Qty,Note", "0,3,4,1,2,0")]
        [InlineData(false, "F1,F2,F3,F4,F5,F6", "0,0,0,0,0,0")]
        public void ColumnInfoNamesAndTypesFollowTheHeaderChoice(bool bInFirstDataRow, string names, string types)
        {
            // With true, names come from the header and types from the data rows. Note holds 7 and
            // then n/a yet is expected as 0, so a text value in a later row decides the type. With
            // false, the names are F1 to F6 and the header text counts as data, so every column is
            // 0.
            IOpenXmlColumnList columns = WriteAndOpen(TypedSheet).GetColumnInfo(bInFirstDataRow);

            var all = Enumerable.Range(0, columns.GetCount()).Select(columns.GetByIndex).ToList();
            Assert.Equal(names, string.Join(",", all.Select(c => c.GetName())));
            Assert.Equal(types, string.Join(",", all.Select(c => c.GetColumnType())));
        }

        [Fact]
        public void BlankFirstDataCellLeavesTheColumnTypeToLaterRows()
        {
            IOpenXmlColumnList columns = WriteAndOpen(sheet =>
            {
                IOpenXmlRow header = sheet.AddRow();
                header.AddNewCell().SetStringValue("Born");
                header.AddNewCell().SetStringValue("Name");
                // Column A's first data cell is blank, so the date in the next row sets A's type
                // to 3.
                sheet.AddRow().AddCell("B").SetStringValue("Ann");
                IOpenXmlRow row = sheet.AddRow();
                row.AddNewCell().SetDateValue(31120);
                row.AddNewCell().SetStringValue("Bob");
            }).GetColumnInfo(true);

            Assert.Equal(3, columns.GetByIndex(0).GetColumnType());
        }

        [Theory]
        [InlineData(0u, false, false)]
        [InlineData(1u, true, false)]
        [InlineData(2u, false, true)]
        [InlineData(3u, false, false)]
        [InlineData(16u, false, true)]
        [InlineData(99u, false, false)]
        public void StyleIndexTellsDateAndCurrency(uint styleIndex, bool isDate, bool isCurrency)
        {
            // An empty row is enough, since only the stylesheet written with the workbook matters.
            OpenXmlDocument doc = WriteAndOpen(sheet => sheet.AddRow());

            // Only index 1 counts as a date and only 2 and 16 as currency; 0, 3 and 99 give false
            // for both.
            Assert.Equal(isDate, doc.IsDate(styleIndex));
            Assert.Equal(isCurrency, doc.IsCurrency(styleIndex));
        }

        [Fact]
        public void RepeatedSharedStringIsStoredOnce()
        {
            OpenXmlDocument doc = WriteAndOpen(sheet =>
            {
                IOpenXmlRow row = sheet.AddRow();
                row.AddNewCell().SetStringValue("Same", true);
                row.AddNewCell().SetStringValue("Other", true);
                row.AddNewCell().SetStringValue("Same", true);
            });

            // Three cells were written but the table holds two items, with both Same cells
            // pointing at item 0.
            Assert.Equal(2, doc.Document.WorkbookPart.SharedStringTablePart.SharedStringTable.Count());
            Assert.Equal(1, doc.IndexOfSharedString("Other"));
            Assert.Equal(new[] { "Same", "Other", "Same" }, Cells(doc.GetRows().GetByIndex(0)));
        }

        [Fact]
        public void MissingCellsComeBackAsBlanksInTheirColumns()
        {
            OpenXmlDocument doc = WriteAndOpen(sheet =>
            {
                IOpenXmlRow row = sheet.AddRow();
                row.AddCell("B").SetStringValue("b");
                row.AddCell("D").SetStringValue("d");
                // AddNewCell follows the last added cell, D, so e lands in E. The unwritten A and
                // C come back as empty strings.
                row.AddNewCell().SetStringValue("e");
            });

            Assert.Equal(new[] { "", "b", "", "d", "e" }, Cells(doc.GetRows().GetByIndex(0)));
        }
    }
}
