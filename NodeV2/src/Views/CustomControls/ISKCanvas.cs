/*
 * Interface over a SkiaSharp canvas that exposes clearing, translation, scaling by one ratio, and
 * drawing an SKPicture.
 */
using NodeV2.Service.Interface;
using SkiaSharp;

namespace NodeV2.Views.CustomControls
{
    public interface ISKCanvas
    {
        void Clear();

        void Translate(float width, float height);

        void Scale(float ratio);

        void DrawPicture(SKPicture svgInstancePicture);
    }
}
