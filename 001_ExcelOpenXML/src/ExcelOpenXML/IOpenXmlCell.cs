/*
 * COM-visible view of one spreadsheet cell. Typed setters cover string, number, boolean, date,
 * currency and percentage values and each reports success as a bool. Parent links back to the
 * owning row.
 */
using System;
using System.Runtime.InteropServices;

namespace ExcelOpenXML
{
    [Guid("3B7B8B30-1E34-4836-BB38-481CB94DE0DF")]
    [ComVisible(true)]
    public interface IOpenXmlCell
    {
        IOpenXmlRow Parent { get; set; }
        string GetValue();
        int GetCellType();
        bool SetStringValue(string stringValue, bool useSharedString = false);
        bool SetNumberValue(double doubleValue);
        bool SetBooleanValue(bool boolValue);
        bool SetDateValue(double dateValue);
        bool SetCurrencyValue(double currencyValue);
        bool SetPercentageValue(double percentageValue);
        void SetStyle(uint styleIndex);
        string GetName();
    }
}
