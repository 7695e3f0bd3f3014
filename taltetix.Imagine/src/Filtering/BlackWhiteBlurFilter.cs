/*
 * Smooths a black-and-white picture by majority vote: a pixel becomes white or black when its
 * neighbours lean that way, and otherwise keeps its colour. All votes read a snapshot taken when
 * Apply starts, so changes made in a pass do not affect other pixels in that pass. Picture
 * corners, picture edges and the interior are handled by separate steps, each using only the
 * neighbours that exist. Cycles defaults to one.
 */
namespace taltetix.Imagine.Filtering
{
    public class BlackWhiteBlurFilter : PictureFilter
    {
        public override bool MultipleCyclesEffect
        {
            get { return true; }
        }

        public override int Cycles { get; set; }

        public BlackWhiteBlurFilter()
            : this(1)
        { }
        public BlackWhiteBlurFilter(int cycles)
        {
            Cycles = cycles;
        }

        public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
        {
            // A region narrower or shorter than two pixels is left unchanged.
            if (fx - sx < 2 || fy - sy < 2)
                return;
            Color[,] cache = (Color[,])picture.ColorPoints.Clone();

            //1 pixel algorithm
            //corners
            int x = sx;
            int y = sy;
            // A corner is handled only when the region touches that corner of the picture, and it
            // votes with its three neighbours.
            if (x == 0 && y == 0)//left top
                picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                    cache[x + 1, y], cache[x, y + 1], cache[x + 1, y + 1]);
            x = fx - 1;
            if (x == picture.Width - 1 && y == 0)//right top
                picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                    cache[x - 1, y], cache[x, y + 1], cache[x - 1, y + 1]);
            y = fy - 1;
            if (x == picture.Width - 1 && y == picture.Height - 1)//right bottom
                picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                    cache[x - 1, y], cache[x, y - 1], cache[x - 1, y - 1]);
            x = sx;
            if (x == 0 && y == picture.Height - 1)//left bottom
                picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                    cache[x + 1, y], cache[x, y - 1], cache[x + 1, y - 1]);

            int lx = fx - 1, ly = fy - 1;
            //lines
            //vertical
            if (sy == 0 || fy == picture.Height)
            {
                // Along the top and bottom picture rows, the end pixels are skipped and each pixel
                // votes with five neighbours; y still holds fy - 1 from the corner step.
                for (x = sx + 1; x < lx; x++)
                {
                    if (sy == 0)
                        picture.ColorPoints[x, sy] = GetMostIntensiveColor(cache[x, sy],
                            cache[x - 1, sy], cache[x + 1, sy],
                            cache[x - 1, sy + 1], cache[x, sy + 1], cache[x + 1, sy + 1]);
                    if (fy == picture.Height)
                        picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                            cache[x - 1, y], cache[x + 1, y],
                            cache[x - 1, y - 1], cache[x, y - 1], cache[x + 1, y - 1]);
                }
            }
            //horizontal
            x = fx - 1;
            if (sx == 0 || fx == picture.Width)
            {
                // The left and right picture columns are handled the same way, from sy + 1 up to
                // ly - 1.
                for (y = sy + 1; y < ly; y++)
                {
                    if (sx == 0)
                        picture.ColorPoints[sx, y] = GetMostIntensiveColor(cache[sx, y],
                            cache[sx, y - 1], cache[sx, y + 1],
                            cache[sx + 1, y - 1], cache[sx + 1, y], cache[sx + 1, y + 1]);
                    if (fx == picture.Width)
                        picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                            cache[x, y - 1], cache[x, y + 1],
                            cache[x - 1, y - 1], cache[x - 1, y], cache[x - 1, y + 1]);
                }
            }

            //rest
            sx = sx == 0 ? 1 : sx;
            sy = sy == 0 ? 1 : sy;
            fx = fx == picture.Width ? fx - 1 : fx;
            fy = fy == picture.Height ? fy - 1 : fy;
            // Bounds that touched the picture border were pulled in by one, so all eight
            // neighbours stay inside the array. Where the region ends inside the picture, the
            // neighbours read lie outside the region but still inside the picture.
            for (x = sx; x < fx; x++)
                for (y = sy; y < fy; y++)
                    picture.ColorPoints[x, y] = GetMostIntensiveColor(cache[x, y],
                        cache[x - 1, y - 1], cache[x, y - 1], cache[x + 1, y - 1],
                        cache[x - 1, y], cache[x + 1, y],
                        cache[x - 1, y + 1], cache[x, y + 1], cache[x + 1, y + 1]);
        }
        public Color GetMostIntensiveColor(Color origin, params Color[] colors)
        {
            int w = 0;
            int b = 0;

            int white = Color.White.ARGB;
            int black = Color.Black.ARGB;
            foreach (Color color in colors)
            {
                if (color.ARGB == white)
                    w++;
                else if (color.ARGB == black)
                    b++;
            }

            // Both colours must appear and one must win: among five neighbours, 3 white, 1 black
            // and 1 grey give white, but 4 white and no black keep origin. Only exact white and
            // black values count, and origin itself does not vote.
            if (w == b || w == 0 || b == 0)
                return origin;
            else
                return w > b ? Color.White : Color.Black;
        }
    }
}
