/*
 * Shows a downloaded top-ten API chart in a sidebar picture box, recoloured to fit the current
 * theme. Initialize stores the box, theme and font, sizes the box and builds a themed error image.
 * Draw starts an asynchronous load of the chart. When the load completes, the handler inverts the
 * picture's colours. Initialize must run before either of them, since both rely on what it stores.
 */
using AsideBarPluginsAPI;
using System;
using System.Drawing;
using System.Windows.Forms;
using taltetix.Imagine;
using AsideBarPlugins.Resources;
using System.ComponentModel;

namespace AsideBarPlugins
{
    [AsideBarPluginMarker]
    public class ProgrammableWebApisPlugin : AsideBarPlugin
    {
        protected static readonly string name = "Programmable Web API's";
        protected static readonly string descr = Strings.Description;

        private const string UrlAllTime = "http://www.programmableweb.com/images/charts/Top10APIsAlltime.png";
        private const string UrlLast2Weeks = "http://www.programmableweb.com/images/charts/Top10APIsLast14.png";

        public override string Name { get { return name; } }
        public override string Description { get { return descr; } }

        /// <summary>
        /// Enforces a floor of 60 on both read and write; setting 30 stores 60.
        /// </summary>
        public override ushort UpdateInterval
        {
            get
            {
                return Math.Max(base.UpdateInterval, (ushort)60);
            }
            set
            {
                base.UpdateInterval = Math.Max(value, (ushort)60);
            }
        }

        protected virtual Image ErrorImage { get; set; }

        public override void Initialize(PictureBox paintbox, Theme theme, System.Drawing.Font font)
        {
            OriginPaintbox = paintbox;
            OriginTheme = theme;
            OriginFont = font;

            // Repeated initialization would otherwise leak the previous images.
            if (paintbox.Image != null)
            {
                paintbox.Image.Dispose();
            } // if
            if (ErrorImage != null)
            {
                ErrorImage.Dispose();
            } // if

            // Keeps a 2:1 aspect ratio, so a 200-pixel-wide box becomes 100 pixels high.
            paintbox.Height = (int)(paintbox.Width * 0.5);
            paintbox.SizeMode = PictureBoxSizeMode.Zoom;

            ErrorImage = new Bitmap(paintbox.Width, paintbox.Height);
            Graphics gr = Graphics.FromImage(ErrorImage);
            Brush bg = new SolidBrush(theme.clBorder);
            Brush bs = new SolidBrush(theme.clText);
            gr.FillRectangle(bg, 0, 0, ErrorImage.Width, ErrorImage.Height);
            gr.DrawString(Strings.Error, OriginFont, bs, new RectangleF(0, 0, ErrorImage.Width, ErrorImage.Height));
            bs.Dispose();
            bg.Dispose();
            gr.Dispose();

            // The same bitmap serves as placeholder while loading and as the picture box's own
            // failure image.
            paintbox.InitialImage = paintbox.ErrorImage = ErrorImage;
            // Removing before adding keeps the handler attached once, however often Initialize
            // runs.
            paintbox.LoadCompleted -= paintbox_LoadCompleted;
            paintbox.LoadCompleted += paintbox_LoadCompleted;
        } // Initialize

        public override void Draw(PictureBox paintbox, Theme theme, System.Drawing.Font font)
        {
            // Clearing the location first makes each call start a new load from the same address.
            paintbox.ImageLocation = null;
            paintbox.ImageLocation = UrlAllTime;
        } // Draw

        protected virtual void paintbox_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                Picture pic = OriginPaintbox.Image;
                for (int y = 0; y < pic.Height; y++)
                {
                    for (int x = 0; x < pic.Width; x++)
                    {
                        // Masking drops alpha and the complement inverts RGB with full alpha;
                        // white 0xFFFFFFFF becomes 0xFF000000.
                        int c = ~(pic.ColorPoints[x, y].ARGB & 0xFFFFFF);
                        if (c == taltetix.Imagine.Color.Black.ARGB)
                        {
                            c = OriginTheme.clBorder;
                        } // if
                        pic.ColorPoints[x, y].ARGB = c;
                    } // for x
                } // for y
                OriginPaintbox.Image = pic;
            }
            catch
            {
                OriginPaintbox.Image = ErrorImage;
            }
        } // paintbox_LoadCompleted
    } // ProgrammableWebApisPlugin
} // AsideBarPlugins
