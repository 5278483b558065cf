// Stand-in for the FastReport .NET engine's report page and bands. Sizes of the paper and margins
// are in millimetres, band heights and object positions in screen pixels (96 dpi). A prepared page
// is a ReportPage too, holding the filled text objects at their place on the paper.
using System.Collections.Generic;
using System.Linq;

namespace FastReport
{
    public class ReportPage : Base
    {
        internal const float Mm = 96f / 25.4f;

        public float PaperWidth { get; set; } = 210;
        public float PaperHeight { get; set; } = 297;
        public float LeftMargin { get; set; } = 10;
        public float TopMargin { get; set; } = 10;
        public float RightMargin { get; set; } = 10;
        public float BottomMargin { get; set; } = 10;

        internal IEnumerable<TextObject> Texts
        {
            get { return Items.OfType<TextObject>(); }
        }
    }

    public class PageCollection : List<ReportPage>
    {
    }

    internal class BandBase : Base
    {
        internal float Height { get; set; } = 20;

        internal IEnumerable<TextObject> Texts
        {
            get { return Items.OfType<TextObject>(); }
        }
    }

    // Printed once, at the top of the report.
    internal class ReportTitleBand : BandBase
    {
    }

    // Printed at the top of every page.
    internal class PageHeaderBand : BandBase
    {
    }

    // Printed at the foot of every page.
    internal class PageFooterBand : BandBase
    {
    }

    // Printed once for each row of its data source. A data band without text objects prints a row
    // of the source's column aliases, then one cell for each column of the source in every row.
    internal class DataBand : BandBase
    {
        internal string DataSource { get; set; }
    }
}
