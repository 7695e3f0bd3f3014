/*
 * Draws an analog clock, with the date and weekday under it, into a PictureBox supplied by the
 * plugin host. Initialize paints only the static face (two gradient rings and 60 tick marks) into
 * a new bitmap and makes it the box's image, freeing any previous one. Draw calls Initialize on
 * every call and then paints the hands for the current time and the two text lines over that fresh
 * face. Active is read lazily from a stored property and written back whenever it is set.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using AsideBarPluginsAPI;
using AsideBarPlugins.Resources;

namespace AsideBarPlugins
{
    [AsideBarPluginMarker]
    public class ClockPlugin : AsideBarPlugin
    {
        /// <summary>
        /// Serves as the display name and as the prefix of the settings key used by Active.
        /// </summary>
        protected static readonly string name = "Clock";
        protected static readonly string descr = Strings.Description;

        public override string Name
        {
            get
            {
                return name;
            }
        }
        public override string Description
        {
            get
            {
                return descr;
            }
        }
        public override UInt16 UpdateInterval
        {
            get
            {
                // Always reports 1; the setter discards any assigned value.
                return 1;
            }
            set
            {
            }
        }
        private bool? active = null;
        public override bool Active
        {
            get
            {
                // Loads once on first read, passing bool.TrueString as the fallback; bool.Parse
                // throws if the stored text is not a boolean.
                if (!active.HasValue)
                    active = bool.Parse(GetProperty(Name + "_Active", bool.TrueString));
                return active.Value;
            }
            set
            {
                active = value;
                // Stores the value under Name + "_Active", for example "Clock_Active".
                SetProperty(Name + "_Active", value.ToString());
            }
        }
        public ClockPlugin() : base()
        {
        }
        public override void Initialize(PictureBox paintbox, Theme theme, Font font)
        {
            OriginPaintbox = paintbox;
            OriginTheme = theme;
            OriginFont = font;

            // Height is four fifths of the width with integer division: a width of 150 gives 150 /
            // 5 * 4 = 120, and so does 152.
            Bitmap bmp = new Bitmap(paintbox.Width, paintbox.Width / 5 * 4);
            Graphics g = Graphics.FromImage(bmp);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            Pen penEdge = new Pen(theme.clBorder);
            Pen penText = new Pen(theme.clText);
            int x = bmp.Width / 2 - 2;
            int y = bmp.Height / 2 - 2;
            // The radius fits the smaller side minus a 24 pixel margin: a 150 by 120 bitmap gives
            // (120 - 24) / 2 = 48. The outer ring extends 6 pixels beyond it and the inner ring
            // sits 8 pixels inside it.
            int rad = (Math.Min(bmp.Width, bmp.Height) - 24) / 2;
            int diameter = rad * 2;
            Brush clockBrush = new LinearGradientBrush(
                new Rectangle(x - rad - 6, y - rad - 6,
                    diameter + 12, diameter + 12),
                theme.clGradientClock, theme.clGradientClock0,
                30f);
            Brush clock0Brush = new LinearGradientBrush(
                new Rectangle(x - rad + 8, y - rad + 8,
                    diameter - 16, diameter - 16),
                theme.clGradientClock, theme.clGradientClock1,
                30f);
            g.FillEllipse(clockBrush, x - rad - 6, y - rad - 6, diameter + 12, diameter + 12);
            g.DrawEllipse(penEdge, x - rad - 6, y - rad - 6, diameter + 12, diameter + 12);
            g.FillEllipse(clock0Brush, x - rad + 8, y - rad + 8, diameter - 16, diameter - 16);
            g.DrawEllipse(penEdge, x - rad + 8, y - rad + 8, diameter - 16, diameter - 16);
            // Places one mark every 6 degrees, starting at 3 o'clock because the angle is fed
            // straight to cos and sin. Every fifth mark is a 4 pixel circle, the four at 0, 90,
            // 180 and 270 degrees are 6 pixel circles, and the rest are 1 pixel dots.
            for (int i = 0; i < 60; i++)
            {
                int vx, vy;
                vx = x + (int)(rad * Math.Cos(6 * i * (Math.PI / 180)));
                vy = y + (int)(rad * Math.Sin(6 * i * (Math.PI / 180)));
                if (6 * i % 30 == 0)
                {
                    if (6 * i % 90 == 0)
                        g.DrawEllipse(penText, vx - 3, vy - 3, 6, 6);
                    else
                        g.DrawEllipse(penText, vx - 2, vy - 2, 4, 4);
                }
                else
                {
                    g.DrawEllipse(penText, vx, vy, 1, 1);
                }
            }
            clock0Brush.Dispose();
            clockBrush.Dispose();
            penText.Dispose();
            penEdge.Dispose();
            g.Flush();
            g.Dispose();
            // Disposes the old image before replacing it, because each call builds a new bitmap.
            if (paintbox.Image != null)
                paintbox.Image.Dispose();
            // The box takes the bitmap's height, so Draw computes the same centre and radius from
            // the box size.
            paintbox.Height = bmp.Height;
            paintbox.Image = bmp;
        }
        public override void Draw(PictureBox paintbox, Theme theme, Font font)
        {
            // Rebuilding the face on every call erases the hands from the previous tick.
            Initialize(paintbox, theme, font);

            int xx, yy;

            Graphics g = Graphics.FromImage(paintbox.Image);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            Pen penEdge = new Pen(theme.clBorder);
            Pen penHAng = new Pen(theme.clClockHA, 3f);
            Pen penMAng = new Pen(theme.clClockMA, 2f);
            Pen penSAng = new Pen(theme.clClockSA, 1f);
            int x = paintbox.Width / 2 - 2;
            int y = paintbox.Height / 2 - 2;
            int rad = (Math.Min(paintbox.Width, paintbox.Height) - 24) / 2;
            Brush textBrush = new SolidBrush(theme.clBorder);
            Brush clockBrush = new SolidBrush(theme.clBack);
            Brush sclockBrush = new SolidBrush(theme.clClockSA);
            g.FillEllipse(clockBrush, x - 4, y - 4, 8, 8);
            DateTime t = DateTime.Now;
            // Angles are in degrees, minus 90 so that 0 points up on a y-down surface. At 3:30 the
            // hour angle is 3 * 30 + 30 / 2 - 90 = 15. At minute 30 and second 45 the minute angle
            // is 180 + 45 / 10 - 90 = 94, since the division is integer.
            int Ha = ((t.Hour % 12) * 30) + ((t.Minute / 2)) - (90);
            int Ma = ((t.Minute * 6) + ((t.Second / 10))) - (90);
            int Sa = (t.Second * 6) - (90);
            // The hour hand reaches rad - 24, and a 16 pixel tail points the opposite way (angle +
            // 180).
            xx = x + (int)((rad - 24) * Math.Cos((Ha) * (Math.PI / 180)));
            yy = y + (int)((rad - 24) * Math.Sin((Ha) * (Math.PI / 180)));
            g.DrawLine(penHAng, x, y, xx, yy);
            xx = x + (int)(16f * Math.Cos((Ha + 180) * (Math.PI / 180)));
            yy = y + (int)(16f * Math.Sin((Ha + 180) * (Math.PI / 180)));
            g.DrawLine(penHAng, x, y, xx, yy);
            // The minute hand is longer, at rad - 12, with the same 16 pixel tail.
            xx = x + (int)((rad - 12) * Math.Cos((Ma) * (Math.PI / 180)));
            yy = y + (int)((rad - 12) * Math.Sin((Ma) * (Math.PI / 180)));
            g.DrawLine(penMAng, x, y, xx, yy);
            xx = x + (int)(16f * Math.Cos((Ma + 180) * (Math.PI / 180)));
            yy = y + (int)(16f * Math.Sin((Ma + 180) * (Math.PI / 180)));
            g.DrawLine(penMAng, x, y, xx, yy);
            xx = x + (int)((rad - 12) * Math.Cos((Sa) * (Math.PI / 180)));
            yy = y + (int)((rad - 12) * Math.Sin((Sa) * (Math.PI / 180)));
            g.DrawLine(penSAng, x, y, xx, yy);
            // The second hand's tail is 24 pixels and ends in a small circle drawn at its tip.
            xx = x + (int)(24f * Math.Cos((Sa + 180) * (Math.PI / 180)));
            yy = y + (int)(24f * Math.Sin((Sa + 180) * (Math.PI / 180)));
            g.DrawLine(penSAng, x, y, xx, yy);
            g.DrawEllipse(penSAng, xx - 2, yy - 2, 4, 4);
            g.FillEllipse(sclockBrush, x - 2, y - 2, 4, 4);
            string text;
            text = DateTime.Today.ToShortDateString();
            // Moves the text baseline halfway from the centre toward the bottom edge, then up one
            // line: with y = 58 it becomes 58 + 29 - font.Height.
            y += (y / 2) - font.Height;
            // Centres the text horizontally on x using its measured width.
            g.DrawString(text, font, textBrush, x - (int)(g.MeasureString(text, font).Width) / 2, y);
            // "dddd" formats the full weekday name for the current culture.
            text = DateTime.Today.ToString("dddd");
            g.DrawString(text, font, textBrush, x - (int)(g.MeasureString(text, font).Width) / 2, y + font.Height);
            sclockBrush.Dispose();
            clockBrush.Dispose();
            textBrush.Dispose();
            penSAng.Dispose();
            penMAng.Dispose();
            penHAng.Dispose();
            penEdge.Dispose();
            g.Dispose();
            paintbox.Image = paintbox.Image;
        }
        /// <summary>
        /// Has nothing to configure; the method body is empty.
        /// </summary>
        public override void Configure()
        {
        }
    }
}
