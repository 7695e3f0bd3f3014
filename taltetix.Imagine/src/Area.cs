using System;
using System.Drawing;

namespace taltetix.Imagine
{
    /// <summary>
    /// Area
    /// </summary>
    [Serializable]
    public struct Area
    {
        /// <summary>
        /// Location
        /// </summary>
        public Point Location;
        /// <summary>
        /// Size
        /// </summary>
        public Point Size;

        /// <summary>
        /// X-coordinate
        /// </summary>
        public int X
        {
            // Width and Height are stored in Size as a Point, so Width maps to Size.X and Height
            // to Size.Y.
            get
            {
                return Location.X;
            }
            set
            {
                Location.X = value;
            }
        }
        /// <summary>
        /// Y-coordinate
        /// </summary>
        public int Y
        {
            get
            {
                return Location.Y;
            }
            set
            {
                Location.Y = value;
            }
        }
        /// <summary>
        /// Width
        /// </summary>
        public int Width
        {
            get
            {
                return Size.X;
            }
            set
            {
                Size.X = value;
            }
        }
        /// <summary>
        /// Height
        /// </summary>
        public int Height
        {
            get
            {
                return Size.Y;
            }
            set
            {
                Size.Y = value;
            }
        }
        /// <summary>
        /// True - area is empty (zero in all pos..)
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // True only when location and size are all zero; a zero-size area at any other
                // location is not empty.
                return X == 0 && Y == 0 && Width == 0 && Height == 0;
            }
        }

        /// <summary>
        /// Create new instance of area object
        /// </summary>
        /// <param name="location">Location pos</param>
        /// <param name="size">Size</param>
        public Area(Point location, Point size)
        {
            // Zeroes every field first so the struct is fully assigned before the fields are set.
            this = new Area();
            Location = location;
            Size = size;
        }
        /// <summary>
        /// Create new instance of area object
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="width">Ширина</param>
        /// <param name="height">Высота</param>
        public Area(int x, int y, int width, int height)
            : this(new Point(x, y), new Point(width, height))
        { }
        /// <summary>
        /// Create new instance of area object
        /// </summary>
        /// <param name="width">Ширина</param>
        /// <param name="height">Высота</param>
        public Area(int width, int height)
            : this(0, 0, width, height)
        { }
    }
}
