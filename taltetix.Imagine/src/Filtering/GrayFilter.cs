/*
 * Turns each pixel of the region into an opaque grey whose three channels equal the truncated
 * average of R, G and B; the source alpha is dropped.
 */
namespace taltetix.Imagine.Filtering
{
    public class GrayFilter : PictureFilter
    {
        public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
        {
            for (int i = sx; i < fx; i++)
                for (int j = sy; j < fy; j++)
                {
                    Color origin = picture.ColorPoints[i, j];
                    byte luminance = (byte)((origin.R + origin.G + origin.B) / 3.0);
                    picture.ColorPoints[i, j] = Color.FromArgb(luminance,
                        luminance,
                        luminance);
                }
        }
    }
}
