// Stand-in for the FastReport .NET engine's PDF export: a plain text PDF built by hand, one page
// for each prepared page, the text in the standard Helvetica fonts, in code page 1251 with the
// Cyrillic letters named in each font's encoding.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace FastReport.Export.Pdf
{
    public class PDFExport : ExportBase
    {
        // Windows-1251 writes one byte for each character, so string lengths are byte offsets.
        static readonly Encoding CodePage = Encoding.GetEncoding(1251);

        internal override void Export(Report report, Stream stream)
        {
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
            // Adobe's glyph names: Ё, ё, then А-Я and а-я (afii10017-10049 and afii10065-10097, Ё and ё skipped).
            StringBuilder cyrillic = new StringBuilder("168 /afii10023 184 /afii10071 192");
            for (int i = 0; i < 64; i++)
                cyrillic.Append(" /afii").Append((i < 32 ? 10017 : 10033) + i + (i % 32 >= 6 ? 1 : 0));
            string[] fonts = { "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique" };
            for (int style = 0; style < fonts.Length; style++)
                objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /" + fonts[style] + " /FirstChar 32 /LastChar 255 /Widths [" + Widths((FontStyle)style) +
                    "] /Encoding << /Type /Encoding /BaseEncoding /WinAnsiEncoding /Differences [" + cyrillic + "] >> >>");
            StringBuilder kids = new StringBuilder();
            foreach (ReportPage page in report.PreparedPages)
            {
                float height = page.PaperHeight * 72 / 25.4f;
                StringBuilder content = new StringBuilder();
                foreach (TextObject t in page.Texts)
                {
                    string text = (t.Text ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace('\r', ' ').Replace('\n', ' ');
                    content.AppendFormat(CultureInfo.InvariantCulture, "BT /F{0} {1:0.##} Tf {2:0.###} {3:0.###} {4:0.###} rg {5:0.##} {6:0.##} Td ({7}) Tj ET\n",
                        1 + (t.Font.Bold ? 1 : 0) + (t.Font.Italic ? 2 : 0), t.Font.SizeInPoints, t.TextColor.R / 255f, t.TextColor.G / 255f, t.TextColor.B / 255f,
                        t.Left * 0.75f, height - t.Top * 0.75f - t.Font.SizeInPoints, text);
                }
                kids.Append(objects.Count + 1).Append(" 0 R ");
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R /F2 4 0 R /F3 5 0 R /F4 6 0 R >> >> /Contents {2} 0 R >>",
                    page.PaperWidth * 72 / 25.4f, height, objects.Count + 2));
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + report.PreparedPages.Count + " >>";

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] bytes = CodePage.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        // The widths of codes 32-255 in thousandths of the font size, measured in the system's Arial
        // (or its substitute): the standard fonts' own metrics have none for the Cyrillic letters.
        static string Widths(FontStyle style)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font("Arial", 1000, style, GraphicsUnit.Pixel))
            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                return string.Join(" ", Enumerable.Range(32, 224).Select(c =>
                    Math.Round(g.MeasureString(CodePage.GetString(new[] { (byte)c }), font, PointF.Empty, format).Width)));
            }
        }
    }
}
