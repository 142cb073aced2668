// Stands in for the game's text drawing: Draw records the element in Drawn.Texts.
using System.Drawing;

namespace GTA.UI
{
    public enum Font { ChaletComprimeCologne }

    public enum Alignment { Left, Center }

    public class TextElement
    {
        /// <summary>
        /// Scale and colour are dropped here, and font and alignment below, unlike the real
        /// TextElement, which draws with them.
        /// </summary>
        public TextElement(string caption, PointF position, float scale, Color color)
        {
            Caption = caption;
            Position = position;
        }

        public TextElement(string caption, PointF position, float scale, Color color, Font font, Alignment alignment)
            : this(caption, position, scale, color)
        {
        }

        public string Caption { get; }
        public PointF Position { get; }
        public bool Outline { get; set; }
        public bool Shadow { get; set; }

        public void Draw() => Drawn.Texts.Add(this);
    }
}
