/*
 * Holds columns in insertion order and returns copies of them by position.
 */
using System.Collections.Generic;

namespace ExcelOpenXML
{
    internal class OpenXmlColumnList : IOpenXmlColumnList
    {
        private readonly List<OpenXmlColumn> _list;

        public OpenXmlColumnList()
        {
            _list = new List<OpenXmlColumn>();
        }

        public void AddColumn(OpenXmlColumn f)
        {
            _list.Add(f);
        }

        public IOpenXmlColumn GetByIndex(int zeroBasedIndex)
        {
            // There is no bounds check, so an index outside 0 to Count-1 throws from the list. The
            // copy has no Column or Parent, and calling SetColumnType on it leaves the stored
            // column unchanged.
            return new OpenXmlColumn(
                _list[zeroBasedIndex].GetName(),
                _list[zeroBasedIndex].GetColumnType());
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
