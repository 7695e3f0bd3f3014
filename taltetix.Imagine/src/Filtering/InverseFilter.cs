/*
 * Replaces each pixel of the region with 255 minus each RGB channel as an opaque colour, so (10,
 * 200, 255) becomes (245, 55, 0).
 */
namespace taltetix.Imagine.Filtering
{
    public class InverseFilter : PictureFilter
    {
        public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
        {
            for (int i = sx; i < fx; i++)
                for (int j = sy; j < fy; j++)
                {
                    Color origin = picture.ColorPoints[i, j];
                    picture.ColorPoints[i, j] = Color.FromArgb((byte)(255 - origin.R),
                        (byte)(255 - origin.G),
                        (byte)(255 - origin.B));
                }
        }
    }
}
