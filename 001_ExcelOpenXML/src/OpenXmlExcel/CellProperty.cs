/*
 * Holds the formatting wanted for a spreadsheet cell (number format, font, colours, border and
 * alignment) and starts each instance with a Calibri 11 font.
 */
namespace OpenXmlExcel
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DocFont = DocumentFormat.OpenXml.Spreadsheet.Font;
    using Fill = DocumentFormat.OpenXml.Spreadsheet.Fill;
    using Font = System.Drawing.Font;
    using HorizontalAlignmentValues = DocumentFormat.OpenXml.Spreadsheet.HorizontalAlignmentValues;
    using PatternValues = DocumentFormat.OpenXml.Spreadsheet.PatternValues;
    using VerticalAlignmentValues = DocumentFormat.OpenXml.Spreadsheet.VerticalAlignmentValues;

    public class CellProperty

    {
        public UInt32Value NumberFormatId { get; set; }

        public string CustomNumberFormat { get; set; }

        /// <summary>
        /// The alias at the top makes this a System.Drawing font, not the spreadsheet Font type
        /// aliased as DocFont.
        /// </summary>
        public Font Font { get; set; }

        public Color CellColor { get; set; }

        public Color CellBackgroundColor { get; set; }

        public BorderStyleValues BorderStyle { get; set; }

        public Color BorderColor { get; set; }

        public Alignment alignment { get; set; }

        public CellProperty()
        {
            // Every new instance starts with Calibri at size 11 until a caller assigns another
            // Font.
            Font = new Font("Calibri", 11);
            CellColor = null;
        }
    }
}
