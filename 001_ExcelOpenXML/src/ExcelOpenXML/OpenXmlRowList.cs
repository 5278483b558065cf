using System.Collections.Generic;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    /// <summary>
    /// The rows GetRows read from a sheet. Each row gets the document so its cells can resolve
    /// shared strings and styles.
    /// </summary>
    internal class OpenXmlRowList : IOpenXmlRowlList
    {
        private readonly List<OpenXmlRow> _list;
        private IOpenXmlDocument _document;

        public OpenXmlRowList()
        {
            _list = new List<OpenXmlRow>();
        }

        public void SetDocument(IOpenXmlDocument doc)
        {
            _document = doc;
        }

        public void AddRow(Row row)
        {
            OpenXmlRow openXmlRow = new OpenXmlRow(row);
            openXmlRow.SetDocument(_document);
            _list.Add(openXmlRow);
        }

        /// <summary>
        /// An index outside 0 to GetCount()-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public IOpenXmlRow GetByIndex(int zeroBasedIndex)
        {
            return _list[zeroBasedIndex];
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
