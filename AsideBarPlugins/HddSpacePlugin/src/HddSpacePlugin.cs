/*
 * Draws a usage panel for each local fixed or removable drive that is ready into a new bitmap,
 * which then replaces the picture box's image. Each drive gets two rows: a label row, then a usage
 * bar with free and total space. The Active flag is read once from a stored property and cached,
 * and writes go back to storage.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using AsideBarPlugins.Resources;

using AsideBarPluginsAPI;

namespace AsideBarPlugins
{
	[AsideBarPluginMarker()]
	public class HddSpacePlugin : AsideBarPlugin
	{
		#region- - Variables - - -
		protected static readonly string name  = "HDD Space";
		protected static readonly string descr = Strings.Description;
		#endregion

		public HddSpacePlugin() {}

		#region- - Properties - - -
		public override string Name
		{ get { return name; } }

		public override string Description
		{ get { return descr; } }

		private bool? active = null;
		public override bool Active
		{
			get
			{
				// The stored "_Active" value is parsed only on first read and defaults to true
				// when nothing is stored.
				if (active == null)
					active = bool.Parse(GetProperty(Name + "_Active", bool.TrueString));
				return active.Value;
			}
			set
			{
				active = value;
				SetProperty(Name + "_Active", value.ToString());
			}
		}
		#endregion

		public override void Draw(PictureBox paintbox, Theme theme, Font font)
		{
			// start drawing
			List<DriveInfo> drives = new List<DriveInfo>(DriveInfo.GetDrives());
			// Drives that are not ready are dropped because reading their sizes would throw.
			drives.RemoveAll(d => (d.DriveType != DriveType.Fixed && d.DriveType != DriveType.Removable)
				|| !d.IsReady);

			int height = font.Height;
			// Two rows per drive plus two border pixels: a font height of 13 and 3 drives gives 80
			// pixels.
			Bitmap map = new Bitmap(paintbox.Width, height * drives.Count * 2 + 2);

			Graphics g = Graphics.FromImage(map);
			Pen    pen = new Pen(theme.clBorder);

			SolidBrush brush = new SolidBrush(theme.clBorder);
			SolidBrush br    = new SolidBrush(theme.clText);

			int width = map.Width  - 2;

			g.DrawRectangle(pen, 0, 0, map.Width - 1, map.Height - 1);

			int  y = 1;
			double percent;

			System.Drawing.Brush b;
			foreach (DriveInfo d in drives)
			{
				// Used fraction: a 100 GB drive with 25 GB free gives 0.75.
				percent = (double)(d.TotalSize - d.TotalFreeSpace) / d.TotalSize;
				g.FillRectangle(brush, 1, y, width, height);
				g.DrawString(string.Format("[{0}] {1} ({2})", d.Name, d.VolumeLabel, d.DriveFormat), font, br, 0, y-1);

				y += height;
				// The bar colour escalates above 80% and 90% used.
				b = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 1, map.Width, height), theme.clGradient1,
					(percent > 0.9 ? Color.OrangeRed : (percent > 0.8 ? Color.Orange : theme.clDefaultHdd)), System.Drawing.Drawing2D.LinearGradientMode.Vertical);
				// The bar width scales with usage: 0.75 × 198 gives 148 pixels.
				g.FillRectangle(b, 1, y, (int)(percent * width), height);

				b.Dispose();
				b = new SolidBrush(percent > 0.9 ? Color.Red : (percent > 0.8 ? Color.OrangeRed : theme.clDefaultHdd));
				// Byte counts are divided by 1024 three times to give binary gigabytes.
				g.DrawString(string.Format(Strings.HddInfoFormat, d.TotalFreeSpace/1024d/1024d/1024d, d.TotalSize/1024d/1024d/1024d), font, b, 0, y);
				b.Dispose();

				y += height;
			}

			pen.Dispose();
			br.Dispose();
			brush.Dispose();

			g.Dispose();

			// end drawing
			if (paintbox.Image != null)
				paintbox.Image.Dispose();
			// The old image is disposed above before being replaced, and the box is resized to fit
			// the new bitmap.
			paintbox.Height = map.Height + 1;
			paintbox.Image  = map;
		}
	}
}
