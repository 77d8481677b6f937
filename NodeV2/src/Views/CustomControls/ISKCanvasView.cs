/*
 * Interface over a SkiaSharp canvas view: redraw requests, the hosting Forms View, and the
 * PaintSurface event.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    public interface ISKCanvasView
    {
        void InvalidateSurface();

        View View { get; }

        event System.EventHandler<PaintSurfaceEventArgs> PaintSurface;
    }
}
