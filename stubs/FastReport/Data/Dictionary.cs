// Stand-in for the FastReport .NET engine's data dictionary: table data sources with their
// columns, bound to DataSet tables by Report.RegisterData, and report parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace FastReport.Data
{
    public class Dictionary : Base
    {
        /// <summary>
        /// A new list is built from the children on every read, so adding to it or removing from it
        /// leaves the dictionary unchanged. This is unlike FastReport, where DataSources is the
        /// dictionary's own collection.
        /// </summary>
        public DataSourceCollection DataSources
        {
            get { return new DataSourceCollection(Items.OfType<DataSourceBase>()); }
        }

        /// <summary>
        /// Internal and rebuilt on every read in this stub, whereas FastReport's Dictionary exposes
        /// Parameters as a public collection that it owns.
        /// </summary>
        internal ParameterCollection Parameters
        {
            get { return new ParameterCollection(Items.OfType<Parameter>()); }
        }
    }

    public class DataSourceBase : Base
    {
        internal DataTable Table;
        int _row;

        public string ReferenceName { get; set; }

        public ColumnCollection Columns
        {
            get { return new ColumnCollection(Items.OfType<Column>()); }
        }

        public bool HasMoreRows
        {
            get { return Table != null && _row < Table.Rows.Count; }
        }

        public void Init()
        {
            _row = 0;
        }

        public void Next()
        {
            _row++;
        }

        // The current row's value of the column, converted to the column's data type; null for a
        // missing or empty value.
        public object this[Column column]
        {
            get
            {
                if (!HasMoreRows || !Table.Columns.Contains(column.Name))
                    return null;
                object value = Table.Rows[_row][column.Name];
                return value is DBNull || "".Equals(value) ? null : Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
            }
        }

        internal string Text(Column column)
        {
            object value = this[column];
            string format = column.Format == ColumnFormat.Currency ? "C" : column.Format == ColumnFormat.Number ? "N" : value is DateTime ? "d" : null;
            return format != null && value != null ? ((IFormattable)value).ToString(format, null) : Convert.ToString(value);
        }
    }

    public class TableDataSource : DataSourceBase
    {
    }

    public class DataSourceCollection : List<DataSourceBase>
    {
        public DataSourceCollection(IEnumerable<DataSourceBase> items) : base(items)
        {
        }
    }

    public enum ColumnFormat
    {
        Auto,
        Number,
        Currency
    }

    public enum ColumnBindableControl
    {
        Text,
        CheckBox,
        Picture
    }

    public class Column : Base
    {
        string _alias;

        public string Alias
        {
            get { return _alias ?? Name; }
            set { _alias = value; }
        }

        public Type DataType { get; set; } = typeof(string);
        public ColumnFormat Format { get; set; }

        public ColumnBindableControl BindableControl
        {
            get { return DataType == typeof(bool) ? ColumnBindableControl.CheckBox : DataType == typeof(byte[]) ? ColumnBindableControl.Picture : ColumnBindableControl.Text; }
        }
    }

    public class ColumnCollection : List<Column>
    {
        public ColumnCollection(IEnumerable<Column> items) : base(items)
        {
        }
    }

    public class Parameter : Base
    {
        public string Description { get; set; }
        public Type DataType { get; set; } = typeof(string);
        public object Value { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        public ParameterCollection(IEnumerable<Parameter> items) : base(items)
        {
        }

        public Parameter FindByName(string name)
        {
            return Find(p => p.Name == name);
        }
    }
}
