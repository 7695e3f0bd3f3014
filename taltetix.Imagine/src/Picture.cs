using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace taltetix.Imagine
{
    /// <summary>
    /// Picture class
    /// </summary>
    [Serializable]
    public class Picture
    {
        /// <summary>
        /// Array of color points of picture
        /// </summary>
        private Color[,] colorPoints;
        /// <summary>
        /// Array of color points of picture
        /// </summary>
        public virtual Color[,] ColorPoints
        {
            get { return colorPoints; }
            protected set { colorPoints = value; }
        }
        /// <summary>
        /// Width of picture
        /// </summary>
        public virtual int Width { get; protected set; }
        /// <summary>
        /// Height of picture
        /// </summary>
        public virtual int Height { get; protected set; }

        /// <summary>
        /// Create an empty "Picture" object. For fast creation..
        /// </summary>
        protected Picture()
        {
        }
        /// <summary>
        /// Create picture object with specific image source
        /// </summary>
        /// <param name="image">Image object</param>
        public Picture(Bitmap image)
        {
            // Pixels are held as [x, y], so the array's GetLength(0) is Width and GetLength(1) is
            // Height. Every method here keeps Width and Height equal to those lengths.
            Width = image.Width;
            Height = image.Height;
            ColorPoints = new Color[Width, Height];

            Rectangle rect = new Rectangle(0, 0, Width, Height);
            // Locking as 32bpp ARGB gives one int per pixel whatever the source format. At 4 bytes
            // a pixel a row has no padding, so Width * Height ints cover the whole image in one
            // copy.
            System.Drawing.Imaging.BitmapData bitmapData = image.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            int[] array = new int[Width * Height];

            long offset = 0;

            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, array, 0, Width * Height);
            // The buffer runs row by row (y outer, x inner) while the array is indexed [x, y]. In
            // a 3-wide image, pixel (2, 1) is buffer entry 1 * 3 + 2 = 5.
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    colorPoints[x, y].ARGB = array[offset++];
                }
            }
            image.UnlockBits(bitmapData);
        }
        /// <summary>
        /// Create new picture instance from an array of color
        /// </summary>
        /// <param name="image"></param>
        public Picture(Color[,] image)
        {
            // The array is kept, not copied: later writes through the caller's array show in this
            // picture, and the other way round.
            Set(image);
        }
        
        public static implicit operator Picture(Bitmap image)
        {
            return new Picture(image);
        }
        public static implicit operator Picture(Image image)
        {
            // The cast throws InvalidCastException for an Image that is not a Bitmap.
            return new Picture((Bitmap)image);
        }
        public static implicit operator Bitmap(Picture picture)
        {
            // Each conversion makes a new Bitmap, which the caller owns and should dispose.
            return picture.ToBitmap();
        }
        public static implicit operator Image(Picture picture)
        {
            return picture.ToBitmap();
        }

        protected virtual void Set(Color[,] colorPoints)
        {
            Width = colorPoints.GetLength(0);
            Height = colorPoints.GetLength(1);
            ColorPoints = colorPoints;
        }
        /// <summary>
        /// This shares the source's array, so the two pictures then see each other's pixel writes.
        /// </summary>
        protected virtual void Set(Picture source)
        {
            Width = source.Width;
            Height = source.Height;
            ColorPoints = source.ColorPoints;
        }

        /// <summary>
        /// Create a copy of picture
        /// </summary>
        /// <returns></returns>
        public virtual Picture Clone()
        {
            Picture result = new Picture();
            // The array is copied, so pixel writes to the clone leave this picture alone.
            result.ColorPoints = (Color[,])ColorPoints.Clone();
            result.Width = Width;
            result.Height = Height;
            return result;
        }
        /// <summary>
        /// Create new "image" instance from this picture object
        /// </summary>
        /// <returns></returns>
        public virtual Bitmap ToBitmap()
        {
            // A Bitmap cannot be made with a zero width or height, so an empty picture cannot be
            // converted.
            Bitmap image = new Bitmap(Width, Height);

            Rectangle rect = new Rectangle(0, 0, Width, Height);
            System.Drawing.Imaging.BitmapData bitmapData = image.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int[] array = new int[Width * Height];

            long offset = 0;

            // Same row-by-row order as the constructor, so a round trip keeps every pixel in
            // place.
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    array[offset++] = colorPoints[x, y].ARGB;
                }
            }

            System.Runtime.InteropServices.Marshal.Copy(array, 0, bitmapData.Scan0, array.Length);
            image.UnlockBits(bitmapData);

            return image;
        }

        /// <summary>
        /// Crop picture
        /// </summary>
        /// <param name="x">X-offset</param>
        /// <param name="y">Y-offset</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public virtual void Crop(int x, int y, int width, int height)
        {
            // Same size as now: nothing is cut and the array stays as it is.
            if (width == Width && height == Height)
                return;

            // No bounds check here. The area x..x+width-1, y..y+height-1 must lie inside the
            // picture, or the copy throws IndexOutOfRangeException. Crop(1, 1, 2, 2) on a 4x3
            // picture moves (1, 1)..(2, 2) to (0, 0)..(1, 1).
            Color[,] newColorPoints = new Color[width, height];
            int endX = x + width;
            int endY = y + height;

            for (int _x = x; _x < endX; _x++)
                for (int _y = y; _y < endY; _y++)
                    newColorPoints[_x - x, _y - y] = ColorPoints[_x, _y];

            // A new array replaces the old one, so anything still holding the old ColorPoints no
            // longer sees this picture.
            ColorPoints = newColorPoints;
            Width = width;
            Height = height;
        }
        /// <summary>
        /// Crop picture
        /// </summary>
        /// <param name="start">Start point</param>
        /// <param name="size">Size</param>
        public virtual void Crop(Point start, Point size)
        {
            // size carries the width in X and the height in Y.
            Crop(start.X, start.Y, size.X, size.Y);
        }
        /// <summary>
        /// Crop picture
        /// </summary>
        /// <param name="area">Area</param>
        public virtual void Crop(Area area)
        {
            Crop(area.X, area.Y, area.Width, area.Height);
        }

        /// <summary>
        /// Draw this picture to another picture
        /// </summary>
        /// <param name="destination">Destination picture</param>
        /// <param name="x">Location's x-coordinate</param>
        /// <param name="y">Location's y-coordinate</param>
        public virtual void DrawTo(Picture destination, int x, int y)
        {
            // Color.Transparent is the key colour: pixels of exactly that colour are not copied.
            DrawTo(destination, x, y, Color.Transparent);
        }
        /// <summary>
        /// Draw this picture to another picture
        /// </summary>
        /// <param name="destination">Destination picture</param>
        /// <param name="x">Location's x-coordinate</param>
        /// <param name="y">Location's y-coordinate</param>
        /// <param name="transparency">Transparency</param>
        public virtual void DrawTo(Picture destination, int x, int y, Color transparency)
        {
            // A null destination draws nothing.
            if (destination == null)
                return;

            // The loop bounds clip the source to the part that lands inside the destination. A
            // 2-wide source at x = -1 on a 3-wide destination draws only source column 1, to
            // column 0; at x = 2 it draws only column 0, to column 2.
            for (int yy = Math.Max(0, -y); yy < Math.Min(Height, destination.Height - y); yy++)
                for (int xx = Math.Max(0, -x); xx < Math.Min(Width, destination.Width - x); xx++)
                    if (ColorPoints[xx, yy] != transparency)
                        destination.ColorPoints[x + xx, y + yy] = ColorPoints[xx, yy];
        }
        /// <summary>
        /// Draw this picture to another picture
        /// </summary>
        /// <param name="destination">Destination picture</param>
        /// <param name="location">Location</param>
        public virtual void DrawTo(Picture destination, Point location)
        {
            DrawTo(destination, location.X, location.Y);
        }
        /// <summary>
        /// Draw this picture to another picture
        /// </summary>
        /// <param name="destination">Destination picture</param>
        /// <param name="location">Location</param>
        /// <param name="transparency">Transparency</param>
        public virtual void DrawTo(Picture destination, Point location, Color transparency)
        {
            DrawTo(destination, location.X, location.Y, transparency);
        }
        /// <summary>
        /// Draw this picture to another picture
        /// </summary>
        /// <param name="destination">Destination picture</param>
        /// <param name="location">Location</param>
        public virtual void DrawTo(Picture destination, Area location)
        {
            // This overload scales through GDI+ into the given size and blends by alpha, instead
            // of skipping a key colour. Both conversions make temporary Bitmaps, which are
            // disposed at the end.
            Bitmap bitmap = destination, image = this;
            Graphics gr = Graphics.FromImage(bitmap);
            gr.DrawImage(image, location.X, location.Y, location.Width, location.Height);
            gr.Dispose();
            // Set reads the drawn bitmap back into a new array, so it must run before bitmap is
            // disposed. The destination's old array is replaced, not written to.
            destination.Set(bitmap);
            image.Dispose();
            bitmap.Dispose();
        }
        /// <summary>
        /// Draw this picture to another picture
        /// </summary>
        /// <param name="destination">Destination picture</param>
        /// <param name="targetLocation">Target location</param>
        /// <param name="sourceLocation">Source location</param>
        public virtual void DrawTo(Picture destination, Area targetLocation, Area sourceLocation)
        {
            Bitmap bitmap = destination, image = this;
            Graphics gr = Graphics.FromImage(bitmap);
            // The source rectangle is in pixels of this picture and is stretched to fill the
            // target rectangle.
            gr.DrawImage(image, new Rectangle(targetLocation.X, targetLocation.Y,
                targetLocation.Width, targetLocation.Height), new Rectangle(
                sourceLocation.X, sourceLocation.Y, sourceLocation.Width, sourceLocation.Height),
                GraphicsUnit.Pixel);
            gr.Dispose();
            destination.Set(bitmap);
            image.Dispose();
            bitmap.Dispose();
        }
    }
}
