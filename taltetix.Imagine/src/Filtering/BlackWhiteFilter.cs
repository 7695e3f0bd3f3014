/*
 * Sets each pixel of the region to pure black or white, using the plain average of R, G and B;
 * averages at or below Threshold, which defaults to 127, become black.
 */
namespace taltetix.Imagine.Filtering
{
    public class BlackWhiteFilter : PictureFilter
    {
        public byte Threshold { get; set; }

        public BlackWhiteFilter(byte threshold)
        {
            Threshold = threshold;
        }
        public BlackWhiteFilter()
            :this(127)
        {

        }

        public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
        {
            for (int i = sx; i < fx; i++)
                for (int j = sy; j < fy; j++)
                {
                    Color origin = picture.ColorPoints[i, j];
                    // For example, R 200, G 100, B 0 averages to 100, which is black under the
                    // default threshold.
                    byte luminance = (byte)((origin.R + origin.G + origin.B) / 3.0);
                    picture.ColorPoints[i, j] = luminance <= Threshold ? Color.Black : Color.White;
                }
        }
    }
}
