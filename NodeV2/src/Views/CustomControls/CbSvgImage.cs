/*
 * An SVG image that loads from an embedded resource and can be recoloured. Whenever FillColor
 * changes, the SVG is reloaded, every fill attribute is replaced with that colour, and the result
 * is parsed again into LoadedGraphic.
 */
using System.Xml.Linq;
using System.Xml.XPath;

using NodeV2.Helpers;

using NGraphics;
using System.IO;
using System.Reflection;

using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class SvgIcon : SvgImage
	{
		public SvgIcon()
		{
			// Resources are looked up in the assembly that declares the runtime type, so the SVG
			// files must be embedded there.
			SvgAssembly = GetType().Assembly;
		}

		public static readonly BindableProperty FillColorProperty =
			BindableProperty.Create(
				propertyName: nameof(FillColor),
				returnType: typeof(Color),
				declaringType: typeof(SvgIcon),
				defaultValue: Color.Default,
				propertyChanged: (bindable, oldValue, newValue) => ((SvgIcon)bindable).LoadSvgFromResource());

		public Color FillColor
		{
			get { return (Color)GetValue(FillColorProperty); }
			set { SetValue(FillColorProperty, value); }
		}

		public override void LoadSvgFromResource()
		{
			// If no assembly or no ResourceId is set yet, the load is skipped without error, and a
			// later property change will try again.
			if (SvgAssembly == null || ResourceId == null)
			{
				return;
			}

			Stream stream = SvgAssembly.GetManifestResourceStream(ResourceId);
			if (stream == null)
			{
				throw new System.Exception("Error retrieving " + ResourceId + " make sure Build Action is Embedded Resource");
			}

			var xdoc = XElement.Load(stream);
			// With Color.Default the file's own colours are kept. Any other colour replaces every
			// fill in the document, so a multi-colour icon ends up as a single colour.
			if (FillColor != Color.Default)
			{
				var elements = xdoc.XPathSelectElements("//*[@fill]");

				foreach (var element in elements)
				{
					var attr = element.Attribute("fill");
					if (attr != null)
					{
						attr.Value = FillColor.GetHexString();
					}
				}
			}


			// The changed XML is written back to a string because SvgReader reads from a
			// TextReader.
			StringReader stringReader = new StringReader(xdoc.ToString());

			SvgReader svgReader = new SvgReader(stringReader, 160d);
			LoadedGraphic = svgReader.Graphic;
		}
	}
}
