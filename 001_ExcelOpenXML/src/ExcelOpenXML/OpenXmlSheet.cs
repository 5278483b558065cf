/*
 * Wraps one workbook Sheet element to report its name and relationship id. When it was built with
 * the parameterless constructor or a null sheet, both getters return empty strings instead of
 * throwing.
 */
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXML
{
   internal class OpenXmlSheet : IOpenXmlSheet
    {
        Sheet _sheet;

        public OpenXmlSheet()
        {
        }

        public OpenXmlSheet(Sheet sheet)
        {
            this._sheet = sheet;
        }
        public string GetName()
        {
            if(_sheet!=null)
            {
                return _sheet.Name;
            }

            return "";
        }

        public string GetID()
        {
            if (_sheet != null)
            {
                return _sheet.Id;
            }

            return "";
        }
    }
}
