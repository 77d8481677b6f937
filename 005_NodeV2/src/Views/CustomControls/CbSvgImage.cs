using System.Xml.Linq;
using System.Xml.XPath;

using NodeV2.Helpers;

using NGraphics;
using System.IO;
using System.Reflection;

using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	/// <summary>
	/// SVG image whose fill colours can all be replaced by one colour.
	/// </summary>
	public class CbSvgImage : SvgImage
	{
		public CbSvgImage()
		{
			// Uses the runtime type's assembly, so a subclass looks up resources in its own
			// assembly.
			SvgAssembly = GetType().Assembly;
		}

		public static readonly BindableProperty OverrideFillColorProperty =
			BindableProperty.Create(
				propertyName: nameof(OverrideFillColor),
				returnType: typeof(Color),
				declaringType: typeof(CbSvgImage),
				defaultValue: Color.Default);

		public Color OverrideFillColor
		{
			get { return (Color)GetValue(OverrideFillColorProperty); }
			set { SetValue(OverrideFillColorProperty, value); }
		}

		/// <summary>
		/// Returns without loading if the assembly or path is missing, and throws if the resource
		/// is not found.
		/// </summary>
		public override void LoadSvgFromResource()
		{
			if (SvgAssembly == null || SvgPath == null)
			{
				return;
			}

			Stream stream = SvgAssembly.GetManifestResourceStream(SvgPath);
			if (stream == null)
			{
				throw new System.Exception("Error retrieving " + SvgPath + " make sure Build Action is Embedded Resource");
			}

			var xdoc = XElement.Load(stream);
			// Color.Default means no override; otherwise every fill attribute in the document gets
			// the same colour.
			if (OverrideFillColor != Color.Default)
			{
				var elements = xdoc.XPathSelectElements("//*[@fill]");

				foreach (var element in elements)
				{
					var attr = element.Attribute("fill");
					if (attr != null)
					{
						attr.Value = OverrideFillColor.GetHexString();
					}
				}
			}


			StringReader stringReader = new StringReader(xdoc.ToString());

			SvgReader svgReader = new SvgReader(stringReader, 160d);
			LoadedGraphic = svgReader.Graphic;
		}
	}
}
