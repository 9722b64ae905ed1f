/*
 * Holds one text area of a title or graphic: its angle, brush, font and size, text, bounding box,
 * maximum width and role. Every property is a plain settable value with no checks.
 */
using System.Windows.Media;

namespace Calvirel.BrabeLor.Models
{
    /// <summary>
    /// A text area of a title or graphic.
    /// </summary>
    public class TextArea
    {
        public double Angle { get; set; }
        public SolidColorBrush Color { get; set; }
        public FontFamily Font { get; set; }
        public double FontSize { get; set; }
        public string TextBody { get; set; }
        public double TextBoundX { get; set; }
        public double TextBoundY { get; set; }
        public double TextBoundWidth { get; set; }
        public double TextBoundHeight { get; set; }
        public double TextMaxWidth { get; set; }
        public TextAreaType Type { get; set; }
    }
}
