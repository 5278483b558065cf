// Stand-in for the FastReport .NET engine's text object: a box whose text may hold [Source.Column]
// and [Parameter] expressions.
using System.Drawing;

namespace FastReport
{
    public class TextObject : Base
    {
        internal float Left { get; set; }
        internal float Top { get; set; }
        internal float Width { get; set; } = 100;
        internal float Height { get; set; } = 20;
        internal string Text { get; set; }
        public Font Font { get; set; } = new Font("Arial", 10);
        public Color TextColor { get; set; } = Color.Black;
        public bool Visible { get; set; } = true;
    }
}
