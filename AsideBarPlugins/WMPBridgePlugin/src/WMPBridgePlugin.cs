/*
 * Builds a row of media-player buttons on a host picture box and forwards clicks and mouse-wheel
 * turns to a running wmplayer process as WM_COMMAND messages. Initialize sets the box height,
 * creates one PictureBox per button, and has each builder paint its icon onto its own bitmap
 * through CreateButton and FillButton. TranslateControlsToPaintbox then copies every child bitmap
 * into the host image and drops the child images, so the children stay only as click and wheel
 * targets. Draw shows the row only while a wmplayer process exists, and each handler passes a
 * fixed command id to SendCommandToWMP.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

using taltetix.APIWrap;
using taltetix.Imagine;
using Imagine = taltetix.Imagine;
using Point = System.Drawing.Point;

using AsideBarPlugins.Resources;
using AsideBarPluginsAPI;

namespace AsideBarPlugins
{
    [AsideBarPluginMarker]
    public class WMPBridgePlugin : AsideBarPlugin
    {
        protected static readonly string name = "WMP Bridge";
        protected static readonly string descr = Strings.Description;
        /// <summary>
        /// Standard Win32 message id; SendCommandToWMP passes the command id in wParam and 0 in
        /// lParam.
        /// </summary>
        public const int WM_COMMAND = 0x0111;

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

        /// <summary>
        /// Looks up a top-level window by this class name and caption through FindWindow.
        /// </summary>
        protected virtual IntPtr WMPHandle
        {
            get
            {
                return WindowApiWrap.FindWindow("WMPlayerApp", "Windows Media Player");
            }
        }

        /// <summary>
        /// Paints the button background onto the image the PictureBox already holds, so that image
        /// must exist first. Every stroke and fill uses the theme text colour at alpha 64, which
        /// gives a faint tint instead of a solid colour.
        /// </summary>
        protected virtual void FillButton(PictureBox pbButton, Theme theme, bool fill, bool drawBorder, bool fillEllipse)
        {
            Graphics g = Graphics.FromImage(pbButton.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Pen pen = new Pen(Imagine.Color.FromArgb(64, theme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, theme.clText));            
            if (fillEllipse)
            {
                if (fill) g.FillEllipse(brush, 0, 0, pbButton.Image.Width, pbButton.Image.Height);
                if (drawBorder)
                {
                    // Width - 1 and Height - 1 keep the outline inside the bitmap, since the last
                    // drawable pixel sits one below the size.
                    g.DrawEllipse(pen, 0, 0, pbButton.Image.Width - 1, pbButton.Image.Height - 1);
                    if (!fill) g.DrawEllipse(pen, 0, 0, pbButton.Image.Width - 1, pbButton.Image.Height - 1);
                }
            }
            else
            {
                if (fill) g.FillRectangle(brush, 0, 0, pbButton.Image.Width, pbButton.Image.Height);
                if (drawBorder)
                {
                    g.DrawRectangle(pen, 0, 0, pbButton.Image.Width - 1, pbButton.Image.Height - 1);
                    if (!fill) g.DrawRectangle(pen, 0, 0, pbButton.Image.Width - 1, pbButton.Image.Height - 1);
                }
            }    
            brush.Dispose();        
            pen.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Gives the button a blank bitmap of its own size, wires the click handler and paints the
        /// background with OriginTheme. OriginTheme must already be set, so Initialize assigns it
        /// before it calls any builder.
        /// </summary>
        protected virtual PictureBox CreateButton(Size size, MouseEventHandler clickHandler, bool fill, bool drawBorder, bool fillEllipse)
        {
            PictureBox pic = new PictureBox();
            pic.Size = size;
            pic.Image = new Bitmap(size.Width, size.Height);
            pic.MouseClick += clickHandler;
            FillButton(pic, OriginTheme, fill, drawBorder, fillEllipse);
            return pic;
        }

        /// <summary>
        /// Builds a 48x32 box at the left edge. With the 50-pixel box height set in Initialize, Top
        /// = 50 - 32 - 8 = 10, so the box spans rows 10 to 42.
        /// </summary>
        protected virtual PictureBox GetStopButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(48, 32), WMP_Stop, false, true, fillEllipse);
            pic.Left = 0;
            pic.Top = paintbox.Height - pic.Height - 8;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The 20x10 bar is centred in the 48x32 box: 14 + 20 + 14 = 48 and 11 + 10 + 11 = 32.
            g.FillRectangle(brush, 14, 11, 20, 10);
            g.DrawRectangle(pen, 14, 11, 20, 10);
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            return pic;
        }

        /// <summary>
        /// This is the only button Initialize builds with an ellipse. It is 48x48 and centred
        /// horizontally, and its Top = 50 - 48 = 2 puts it higher than the 32-pixel buttons.
        /// </summary>
        protected virtual PictureBox GetPlayButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(48, 48), WMP_Play, false, true, fillEllipse);
            pic.Left = (paintbox.Width - pic.Width) / 2;
            pic.Top = paintbox.Height - pic.Height;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The triangle spans x 18 to 34 and y 16 to 32, so its vertical midpoint sits at 24,
            // the centre of the 48-pixel box.
            g.FillPolygon(brush, new Point[] { new Point(18, 16), new Point(34, 24), new Point(18, 32) });
            g.DrawPolygon(pen, new Point[] { new Point(18, 16), new Point(34, 24), new Point(18, 32) });
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            return pic;
        }

        /// <summary>
        /// Sits at x 48, right after the 48-wide stop button. It has no border, and its two
        /// left-pointing triangles meet at x 14.
        /// </summary>
        protected virtual PictureBox GetPrevButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(28, 32), WMP_Prev, false, false, fillEllipse);
            pic.Left = 48;
            pic.Top = paintbox.Height - pic.Height - 8;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillPolygon(brush, new Point[] { new Point(6, 16), new Point(14, 10), new Point(14, 22) });
            g.FillPolygon(brush, new Point[] { new Point(14, 16), new Point(22, 10), new Point(22, 22) });
            g.DrawPolygon(pen, new Point[] { new Point(6, 16), new Point(14, 10), new Point(14, 22) });
            g.DrawPolygon(pen, new Point[] { new Point(14, 16), new Point(22, 10), new Point(22, 22) });
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            return pic;
        }

        /// <summary>
        /// Mirrors the previous button with right-pointing triangles, placed at a fixed x of 125
        /// instead of one derived from the box width.
        /// </summary>
        protected virtual PictureBox GetNextButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(28, 32), WMP_Next, false, false, fillEllipse);
            pic.Left = 125;
            pic.Top = paintbox.Height - pic.Height - 8;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillPolygon(brush, new Point[] { new Point(14, 16), new Point(6, 10), new Point(6, 22) });
            g.FillPolygon(brush, new Point[] { new Point(22, 16), new Point(14, 10), new Point(14, 22) });
            g.DrawPolygon(pen, new Point[] { new Point(14, 16), new Point(6, 10), new Point(6, 22) });
            g.DrawPolygon(pen, new Point[] { new Point(22, 16), new Point(14, 10), new Point(14, 22) });
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            return pic;
        }

        /// <summary>
        /// Sits 12 pixels in from the right edge, leaving room for the 12-wide volume buttons
        /// beside it. Because the wheel handler is attached here too, scrolling over this button
        /// also changes the volume.
        /// </summary>
        protected virtual PictureBox GetMuteButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(36, 32), WMP_Mute, false, true, fillEllipse);
            pic.Left = paintbox.Width - pic.Width - 12;
            pic.Top = paintbox.Height - pic.Height - 8;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillPolygon(brush, new Point[] { new Point(12, 12), new Point(18, 12), new Point(24, 6), new Point(24, 26), new Point(18, 20), new Point(12, 20) });
            g.DrawPolygon(pen, new Point[] { new Point(12, 12), new Point(18, 12), new Point(24, 6), new Point(24, 26), new Point(18, 20), new Point(12, 20) });
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            pic.MouseWheel += OnMouseWheel;
            return pic;
        }

        /// <summary>
        /// Upper of two stacked 12x16 buttons on the right edge: Top = 50 - 16*2 - 8 = 10, so it
        /// covers rows 10 to 26.
        /// </summary>
        protected virtual PictureBox GetVolUpButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(12, 16), WMP_VolumeUp, false, true, fillEllipse);
            pic.Left = paintbox.Width - pic.Width;
            pic.Top = paintbox.Height - pic.Height * 2 - 8;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillPolygon(brush, new Point[] { new Point(6, 5), new Point(8, 11), new Point(4, 11) });
            g.DrawPolygon(pen, new Point[] { new Point(6, 5), new Point(8, 11), new Point(4, 11) });
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            pic.MouseWheel += OnMouseWheel;
            return pic;
        }

        /// <summary>
        /// Lower of the stacked pair: Top = 50 - 16 - 8 = 26, directly under the up button, ending
        /// at row 42.
        /// </summary>
        protected virtual PictureBox GetVolDownButton(PictureBox paintbox, bool fillEllipse)
        {
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            Brush brush = new SolidBrush(Imagine.Color.FromArgb(64, OriginTheme.clText));
            PictureBox pic = CreateButton(new Size(12, 16), WMP_VolumeDown, false, true, fillEllipse);
            pic.Left = paintbox.Width - pic.Width;
            pic.Top = paintbox.Height - pic.Height - 8;
            Graphics g = Graphics.FromImage(pic.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillPolygon(brush, new Point[] { new Point(4, 5), new Point(8, 5), new Point(6, 11) });
            g.DrawPolygon(pen, new Point[] { new Point(4, 5), new Point(8, 5), new Point(6, 11) });
            g.Dispose();
            brush.Dispose();
            pen.Dispose();
            pic.MouseWheel += OnMouseWheel;
            return pic;
        }
        
        /// <summary>
        /// Must run after all buttons are added. It flattens their artwork into the host bitmap and
        /// leaves each child without an image.
        /// </summary>
        protected virtual void TranslateControlsToPaintbox()
        {
            Graphics g = Graphics.FromImage(OriginPaintbox.Image);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Pen pen = new Pen(Imagine.Color.FromArgb(64, OriginTheme.clText));
            for (int i = 0; i < 2; i++)
            {
                // With the 50-pixel height, these lines run from y 10 to y 2 and from y 41 to y 49
                // on each side, between the row of small buttons and the taller play button.
                g.DrawLine(pen, new Point(48, OriginPaintbox.Height - 40), new Point(98, OriginPaintbox.Height - 48));
                g.DrawLine(pen, new Point(48, OriginPaintbox.Height - 9), new Point(97, OriginPaintbox.Height - 1));
                g.DrawLine(pen, new Point(OriginPaintbox.Width - 48, OriginPaintbox.Height - 40), new Point(OriginPaintbox.Width - 98, OriginPaintbox.Height - 48));
                g.DrawLine(pen, new Point(OriginPaintbox.Width - 48, OriginPaintbox.Height - 9), new Point(OriginPaintbox.Width - 97, OriginPaintbox.Height - 1));
            }
            // Only PictureBox children are copied. Each one is drawn at its own Location, so the
            // host image keeps the layout the builders set.
            foreach (Control control in OriginPaintbox.Controls)
            {
                PictureBox child = control as PictureBox;
                if (child != null)
                {
                    g.DrawImage(child.Image, child.Location);
                    // The child's bitmap is released once it is copied; the control stays in
                    // Controls so its click and wheel handlers still fire.
                    child.Image.Dispose();
                    child.Image = null;
                }
            }            
            pen.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Turns a wheel turn into repeated volume steps, one for each whole notch, in the
        /// direction given by the sign of Delta.
        /// </summary>
        protected virtual void OnMouseWheel(object sender, MouseEventArgs e)
        {
            bool dir = e.Delta > 0;
            // With the usual 120-unit notch, Delta 240 gives 2 volume-up commands and Delta -120
            // gives 1 volume-down. A partial turn such as 60 gives 0 and sends nothing.
            int notches = Math.Abs(e.Delta) / SystemInformation.MouseWheelScrollDelta;
            for (int i = 0; i < notches; i++)
            {
                if (dir)                
                    WMP_VolumeUp(sender, e);                
                else
                    WMP_VolumeDown(sender, e);
            }
            // Marking the event handled tells WinForms not to pass the wheel turn any further.
            if (e is HandledMouseEventArgs handled) handled.Handled = true;
        }

        /// <summary>
        /// Stores the paintbox, theme and font for later use by the builders and
        /// TranslateControlsToPaintbox. The height is fixed at 50 before the bitmap and buttons are
        /// created, because every button position is computed from paintbox.Height.
        /// </summary>
        public override void Initialize(PictureBox paintbox, Theme theme, Font font)
        {
            OriginPaintbox = paintbox;
            OriginTheme = theme;
            OriginFont = font;
            paintbox.Height = 50;            
            paintbox.Image = new Bitmap(paintbox.Width, paintbox.Height);
            paintbox.Controls.Add(GetPlayButton(paintbox, true));
            paintbox.Controls.Add(GetStopButton(paintbox, false));
            paintbox.Controls.Add(GetPrevButton(paintbox, false));
            paintbox.Controls.Add(GetNextButton(paintbox, false));
            paintbox.Controls.Add(GetMuteButton(paintbox, false));
            paintbox.Controls.Add(GetVolUpButton(paintbox, false));
            paintbox.Controls.Add(GetVolDownButton(paintbox, false));
            // Runs after all seven Add calls so that every button is copied into the host image.
            TranslateControlsToPaintbox();
            paintbox.MouseWheel += OnMouseWheel;
        }

        /// <summary>
        /// Runs on every draw and only toggles visibility: the row is shown while at least one
        /// wmplayer process exists and hidden otherwise.
        /// </summary>
        public override void Draw(PictureBox paintbox, Theme theme, Font font)
        {
            Process[] wmpProcess = Process.GetProcessesByName("wmplayer");
            paintbox.Visible = (wmpProcess != null && wmpProcess.Length > 0);

            if (paintbox.Visible)
            {
                foreach (Process p in wmpProcess)
                {
                    // Close frees the Process object's handle without affecting the player process
                    // itself.
                    p.Close();
                }
            }
        }

        public override void Configure()
        {
            
        }

        /// <summary>
        /// Does nothing when no wmplayer process is found. Otherwise only the main window of the
        /// first process in the list receives the command, and then every Process object is closed.
        /// </summary>
        public virtual void SendCommandToWMP(int command)
        {
            Process[] wmpProcess = Process.GetProcessesByName("wmplayer");
            if (wmpProcess != null && wmpProcess.Length > 0)
            {
                WindowApiWrap.SendMessage(wmpProcess[0].MainWindowHandle, WM_COMMAND, command, 0);
                foreach (Process p in wmpProcess)
                {
                    p.Close();
                }
            }
        }

        /// <summary>
        /// Each of these handlers ignores its sender and event arguments and forwards one fixed
        /// command id, so they can serve both as click handlers and as OnMouseWheel's volume steps.
        /// </summary>
        public virtual void WMP_VolumeUp(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98351);
        }

        public virtual void WMP_VolumeDown(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98352);
        }

        public virtual void WMP_Mute(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98353);
        }

        public virtual void WMP_Play(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98344);
        }

        public virtual void WMP_Stop(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98345);
        }

        public virtual void WMP_Prev(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98346);
        }

        public virtual void WMP_Next(object sender, MouseEventArgs e)
        {
            SendCommandToWMP(98347);
        }
        
    }
}
