using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AsideBarPluginsAPI;

namespace AsideBar.Tests
{
	// What the host gives a plugin: a paintbox inside the bar, the default theme, a font; settings in a temporary folder
	static class Host
	{
		public static readonly Font Font = new Font(FontFamily.GenericSansSerif, 9);

		static Host()
		{
			string appData = Path.Combine(Path.GetTempPath(), "asidebar-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
		}

		public static PictureBox Paintbox()
		{
			var bar = new Panel { Width = 200, Height = 600 };
			var paintbox = new PictureBox { Width = 200 };
			bar.Controls.Add(paintbox);
			return paintbox;
		}

		public static T Start<T>(PictureBox paintbox = null) where T : AsideBarPlugin, new()
		{
			var plugin = new T();
			plugin.Initialize(paintbox ?? Paintbox(), Theme.Default, Font);
			return plugin;
		}

		public static int Count(Image image, Color color)
		{
			var bitmap = (Bitmap)image;
			int count = 0;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
					if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
						count++;
			return count;
		}
	}
}
