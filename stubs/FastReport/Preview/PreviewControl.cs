// Stand-in for the FastReport .NET engine's preview control: draws the prepared pages one under
// the other with GDI+, scrolling when they do not fit.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FastReport.Preview
{
    public class PreviewControl : ScrollableControl
    {
        Report _report;

        public PreviewControl()
        {
            AutoScroll = true;
            BackColor = Color.Gray;
            DoubleBuffered = true;
        }

        internal void Show(Report report)
        {
            _report = report;
            AutoScrollMinSize = new Size((int)(report.PreparedPages.Max(p => p.PaperWidth) * ReportPage.Mm) + 20,
                (int)report.PreparedPages.Sum(p => p.PaperHeight * ReportPage.Mm + 10) + 10);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_report == null)
                return;
            float y = 10 + AutoScrollPosition.Y;
            foreach (ReportPage page in _report.PreparedPages)
            {
                float x = 10 + AutoScrollPosition.X;
                e.Graphics.FillRectangle(Brushes.White, x, y, page.PaperWidth * ReportPage.Mm, page.PaperHeight * ReportPage.Mm);
                foreach (TextObject t in page.Texts)
                    using (SolidBrush brush = new SolidBrush(t.TextColor))
                        e.Graphics.DrawString(t.Text, t.Font, brush, new RectangleF(x + t.Left, y + t.Top, t.Width, t.Height));
                y += page.PaperHeight * ReportPage.Mm + 10;
            }
        }
    }
}
