using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    /// <summary>
    /// ISKCanvasView over a SkiaSharp canvas view: its paint events are passed on with the canvas
    /// and the surface size.
    /// </summary>
    public class SKCanvasViewWrapper : ISKCanvasView
    {
        private readonly SKCanvasView _canvasView = new SKCanvasView();

        public SKCanvasViewWrapper()
        {
            _canvasView.PaintSurface += (sender, e) => PaintSurface?.Invoke(this, new PaintSurfaceEventArgs(e.Surface.Canvas, e.Info));
        }

        public event EventHandler<PaintSurfaceEventArgs> PaintSurface;

        public View View => _canvasView;

        public void InvalidateSurface()
        {
            _canvasView.InvalidateSurface();
        }
    }

    public class PaintSurfaceEventArgs : EventArgs
    {
        public PaintSurfaceEventArgs(SKCanvas canvas, SKImageInfo info)
        {
            Canvas = canvas;
            Info = info;
        }

        public SKCanvas Canvas { get; }

        public SKImageInfo Info { get; }
    }
}
