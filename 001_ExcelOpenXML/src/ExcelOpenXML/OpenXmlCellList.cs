/*
 * Keeps cells in insertion order and hands out copies of them by position.
 */
using System.Collections.Generic;

namespace ExcelOpenXML
{
    internal class OpenXmlCellList : IOpenXmlCellList
    {
        private readonly List<OpenXmlCell> _list;

        public OpenXmlCellList()
        {
            _list = new List<OpenXmlCell>();
        }

        public void AddCell(OpenXmlCell f)
        {
            _list.Add(f);
        }

        public IOpenXmlCell GetByIndex(int zeroBasedIndex)
        {
            // An index at or past Count gives value "" and type 0 instead of throwing, so with 2
            // cells index 5 yields that empty cell. A negative index still reaches the list and
            // throws. The copy has no Cell or Parent.
            string value = zeroBasedIndex < _list.Count ? _list[zeroBasedIndex].GetValue() : "";
            int type = zeroBasedIndex < _list.Count ? _list[zeroBasedIndex].GetCellType() : default(int);

            return new OpenXmlCell(value, type);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
