/*
 * Holds Sheet elements in the order AddSheet receives them. Each GetByIndex call returns a new
 * OpenXmlSheet wrapper. An index outside 0 to GetCount()-1 makes the underlying List throw
 * ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    internal class OpenXmlSheetList : IOpenXmlSheetList
    {
        private List<DocumentFormat.OpenXml.Spreadsheet.Sheet> _list;

        public OpenXmlSheetList()
        {
            _list=new List<Sheet>();
        }

        public void AddSheet(DocumentFormat.OpenXml.Spreadsheet.Sheet f)
        {
           _list.Add(f);
        }

        public IOpenXmlSheet GetByIndex(int zeroBasedIndex)
        {
            return  new OpenXmlSheet(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
