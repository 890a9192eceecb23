// Stand-in for the SkiaSharp.Views.Forms package, which NuGet does not serve here. An SKCanvasView
// paints on a real SkiaSharp raster surface of the view's laid-out size, when it gets that size
// and whenever it is invalidated, as the phone's renderer does; the last picture is kept for the
// phone's screen.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// What the last paint drew, or null before the view had a size.
        /// </summary>
        public SKBitmap Picture { get; private set; }

        public void InvalidateSurface()
        {
            if (Width <= 0 || Height <= 0)
                return;

            var info = new SKImageInfo((int)Math.Round(Width), (int)Math.Round(Height));
            var picture = new SKBitmap(info);
            using (var surface = SKSurface.Create(info, picture.GetPixels(), info.RowBytes))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
            Picture?.Dispose();
            Picture = picture;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
