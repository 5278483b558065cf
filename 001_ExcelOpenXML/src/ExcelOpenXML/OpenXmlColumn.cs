/*
 * Pairs an OpenXML Column with a name and a mutable integer type code, which starts at -1 unless
 * one is given.
 */
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    internal class OpenXmlColumn : IOpenXmlColumn
    {
        private readonly Column _column;
        private readonly string _name;
        /// <summary>
        /// Not readonly, unlike the other fields, because SetColumnType changes it after
        /// construction.
        /// </summary>
        private int _type;

        public OpenXmlColumn(Column column, string name)
        {
            _column = column;
            _name = name;
            _type = -1;
        }

        /// <summary>
        /// No Column is attached, so the Column property returns null.
        /// </summary>
        public OpenXmlColumn()
        {
            _name = "";
            _type = -1;
        }

        /// <summary>
        /// Used for copies that carry only a name and a type.
        /// </summary>
        public OpenXmlColumn(string name, int type)
        {
            _name = name;
            _type = type;
        }

        public IOpenXmlWorksheet Parent { get; set; }

        public Column Column
        {
            get { return _column; }
        }

        public string GetName()
        {
            return _name;
        }

        public int GetColumnType()
        {
            return _type;
        }

        public void SetColumnType(int type)
        {
            _type = type;
        }
    }
}
