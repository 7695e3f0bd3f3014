/*
 * Bundles a pass count, a pixel rectangle and a target picture. The constructor calls the virtual
 * SetParameters, so a derived override runs before the derived constructor body.
 */
namespace taltetix.Imagine.Filtering
{
    public class FilterThreadParameters
    {
        public int Cycles { get; set; }

        public int StartX { get; set; }
        public int StartY { get; set; }

        public int FinishX { get; set; }
        public int FinishY { get; set; }

        public Picture Picture { get; set; }

        public FilterThreadParameters(int cycles, int sx, int sy, int fx, int fy, Picture picture)
        {
            SetParameters(cycles, sx, sy, fx, fy, picture);
        }

        public virtual void SetParameters(int cycles, int sx, int sy, int fx, int fy, Picture picture)
        {
            Cycles = cycles;
            StartX = sx;
            StartY = sy;
            FinishX = fx;
            FinishY = fy;
            Picture = picture;
        }
    }
}
