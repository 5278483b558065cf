/*
 * Wraps an OpenXML spreadsheet Cell so a preloaded value and type can be read back and typed
 * values can be written into the Cell. Each typed setter formats its input as text and passes it
 * to the private SetValue, which writes the CellValue, an optional style index and the DataType.
 * String writes can use the workbook's shared-string table, which is reached through the Parent
 * chain of row, worksheet and document.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
    internal class OpenXmlCell : IOpenXmlCell
    {
        private readonly Cell _cell;
        private readonly string _value;
        /// <summary>
        /// Type code supplied at construction; it is -1 when the instance is built from a Cell
        /// alone.
        /// </summary>
        private readonly int _type;

        /// <summary>
        /// Wraps a live Cell; value and type stay null and -1, so GetValue and GetCellType return
        /// no read data.
        /// </summary>
        public OpenXmlCell(Cell cell)
        {
            _cell = cell;
            _value = null;
            _type = -1;
        }

        /// <summary>
        /// Holds only a value and a type with no Cell, so the setters, SetStyle and GetName need
        /// one of the other constructors.
        /// </summary>
        public OpenXmlCell(string value, int type)
        {
            _value = value;
            _type = type;
        }

        public OpenXmlCell(string value, int type, Cell cell)
        {
            _value = value;
            _type = type;
            _cell = cell;
        }

        public IOpenXmlRow Parent { get; set; }

        public string GetValue()
        {
            return _value;
        }

        public int GetCellType()
        {
            return _type;
        }

        /// <summary>
        /// The style index is written only when one is given; Date is never written to DataType,
        /// which leaves the cell's existing DataType in place.
        /// </summary>
        private bool SetValue(CellValues valueType, string value, uint? styleIndex)
        {
            _cell.CellValue = new CellValue(value);

            if (styleIndex.HasValue)
                _cell.StyleIndex = styleIndex.Value;

            if (valueType != CellValues.Date)
                _cell.DataType = new EnumValue<CellValues>(valueType);

            return true;
        }

        public bool SetStringValue(string stringValue, bool useSharedString = false)
        {
            // Parent must be set on this cell, its row and its worksheet, because the
            // shared-string table is reached through that chain.
            var row = Parent;
            var worksheet = row.Parent;
            var document = worksheet.Parent;

            var value = stringValue;
            CellValues cellValueType;

            if (useSharedString)
            {
                // The string is added only when absent, then its index is looked up again so the
                // cell stores that position; a string already at position 4 writes "4".
                if (document.IndexOfSharedString(stringValue) == -1)
                {
                    document.AddSharedString(stringValue, false);
                }

                value = document.IndexOfSharedString(stringValue).ToString(CultureInfo.InvariantCulture);
                cellValueType = CellValues.SharedString;
            }
            else
            {
                cellValueType = CellValues.String;
            }

            return SetValue(cellValueType, value, null);
        }

        public bool SetNumberValue(double doubleValue)
        {
            // Invariant culture keeps '.' as the decimal separator, so 2.5 writes "2.5" whatever
            // the machine's locale.
            var value = doubleValue.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            return SetValue(CellValues.Number, value, null);
        }

        public bool SetPercentageValue(double percentageValue)
        {
            var value = percentageValue.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            // Uses the same number text as SetNumberValue, with fixed style index 3.
            return SetValue(CellValues.Number, value, 3u);
        }

        public bool SetCurrencyValue(double currencyValue)
        {
            var value = currencyValue.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            // Uses the same number text as SetNumberValue, with fixed style index 2.
            return SetValue(CellValues.Number, value, 2u);
        }

        public bool SetBooleanValue(bool boolValue)
        {
            // Booleans are stored as the text "1" or "0".
            var value = boolValue ? "1" : "0";
            return SetValue(CellValues.Boolean, value, null);
        }

        public bool SetDateValue(double dateValue)
        {
            // The date arrives as a double and is written as number text with style index 1.
            var value = dateValue.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            return SetValue(CellValues.Date, value, 1u);
        }

        public void SetStyle(uint styleIndex)
        {
            _cell.StyleIndex = styleIndex;
        }

        public string GetName()
        {
            // Returns the Cell's reference text, which requires a Cell-backed instance.
            return _cell.CellReference.Value;
        }
    }
}
