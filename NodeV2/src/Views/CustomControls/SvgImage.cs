/*
 * Base for views that show an SVG drawing. Setting ResourceId makes the subclass run
 * LoadSvgFromResource, and only a subclass can set LoadedGraphic because its setter is protected.
 */
using System.Reflection;
using NGraphics;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    /// <summary>
    /// SVG image read from the embedded resource ResourceId of SvgAssembly; it is loaded again
    /// whenever ResourceId changes.
    /// </summary>
    public abstract class SvgImage : ContentView
    {
        /// <summary>
        /// propertyChanged runs only when the id actually changes, so setting the same id again
        /// does not reload. SvgAssembly is a plain property whose change alone loads nothing, so it
        /// has to be set before ResourceId.
        /// </summary>
        public static readonly BindableProperty ResourceIdProperty =
            BindableProperty.Create(
                propertyName: nameof(ResourceId),
                returnType: typeof(string),
                declaringType: typeof(SvgImage),
                defaultValue: default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SvgImage)bindable).LoadSvgFromResource());

        public string ResourceId
        {
            get { return (string)GetValue(ResourceIdProperty); }
            set { SetValue(ResourceIdProperty, value); }
        }

        public Assembly SvgAssembly { get; set; }

        public Graphic LoadedGraphic { get; protected set; }

        public int CornerRadius { get; set; }

        public double AbsoluteSize { get; set; }

        public abstract void LoadSvgFromResource();
    }
}
