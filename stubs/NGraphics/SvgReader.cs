// Stands in for NGraphics.SvgReader and NGraphics.Graphic (NGraphics package): reads an SVG document into a
// graphic that knows its size; nothing is drawn here.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NGraphics
{
    public class SvgReader
    {
        public SvgReader(TextReader reader, double pixelsPerInch)
        {
            var svg = XElement.Load(reader);
            var viewBox = ((string)svg.Attribute("viewBox"))?.Split(' ', ',').Where(s => s.Length > 0).ToArray();
            Graphic = new Graphic(
                svg,
                Length((string)svg.Attribute("width"), viewBox?.Length == 4 ? viewBox[2] : null),
                Length((string)svg.Attribute("height"), viewBox?.Length == 4 ? viewBox[3] : null));
        }

        public Graphic Graphic { get; }

        static double Length(string value, string fallback)
        {
            var text = (value ?? fallback ?? "0").TrimEnd('p', 'x');
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var length) ? length : 0;
        }
    }

    public class Graphic
    {
        public Graphic(XElement svg, double width, double height)
        {
            Svg = svg;
            Width = width;
            Height = height;
        }

        public XElement Svg { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
