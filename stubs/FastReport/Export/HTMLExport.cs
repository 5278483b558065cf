// Stand-in for the FastReport .NET engine's HTML export: one positioned block for each prepared
// page, with a bar of links to the pages when Navigator is set.
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace FastReport.Export.Html
{
    public class HTMLExport : ExportBase
    {
        public bool Navigator { get; set; }

        internal override void Export(Report report, Stream stream)
        {
            StringBuilder html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(report.ReportInfo.Name) + "</title></head>\n<body>\n");
            if (Navigator)
            {
                html.Append("<div class=\"navigator\">");
                for (int i = 1; i <= report.PreparedPages.Count; i++)
                    html.AppendFormat("<a href=\"#page{0}\">Page {0}</a> ", i);
                html.Append("</div>\n");
            }
            int n = 0;
            foreach (ReportPage page in report.PreparedPages)
            {
                html.AppendFormat(CultureInfo.InvariantCulture, "<div id=\"page{0}\" style=\"position:relative;width:{1:0}px;height:{2:0}px;margin:10px auto;border:1px solid #999\">\n",
                    ++n, page.PaperWidth * ReportPage.Mm, page.PaperHeight * ReportPage.Mm);
                // Each text is written with only its box, font, colour and text, with no
                // alignment, border or fill, all of which the engine's own HTML export also
                // writes.
                foreach (TextObject t in page.Texts)
                    html.AppendFormat(CultureInfo.InvariantCulture, "<div style=\"position:absolute;left:{0:0}px;top:{1:0}px;width:{2:0}px;height:{3:0}px;font:{4}{5}{6:0.#}pt '{7}';color:{8}\">{9}</div>\n",
                        t.Left, t.Top, t.Width, t.Height, t.Font.Italic ? "italic " : "", t.Font.Bold ? "bold " : "", t.Font.SizeInPoints,
                        t.Font.OriginalFontName ?? t.Font.Name, ColorTranslator.ToHtml(t.TextColor), WebUtility.HtmlEncode(t.Text));
                html.Append("</div>\n");
            }
            html.Append("</body></html>\n");
            byte[] bytes = Encoding.UTF8.GetBytes(html.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
