/*
 * Shows a sidebar panel with a caption strip and a preview of the image whose path the current
 * user's registry stores as NextFile under Control Panel\Desktop. Initialize adds two child
 * PictureBoxes named "header" and "image" to the host paintbox and sizes them. Draw and
 * CurrentImage look up the preview by the name "image", so Initialize must run first. On each
 * update, Draw hides the panel when no path is found and reloads the preview only when the path
 * changes.
 */
using System.Drawing;
using System.Windows.Forms;

using AsideBarPluginsAPI;

namespace AsideBarPlugins
{
		[AsideBarPluginMarker]
		public class DMWallpaperMonitorPlugin : AsideBarPlugin
		{
				public override string Name { get { return name; } }
				public override string Description { get { return descr; } }

				/// <summary>
				/// The setter ignores assigned values, so the interval stays 1.
				/// </summary>
				public override ushort UpdateInterval { get { return 1; } set { } }

				public override Image CurrentImage { get { return ((PictureBox)OriginPaintbox.Controls["image"]).Image; } }

				protected static readonly string name = "DM Wallpaper Monitor";
				protected static readonly string descr = Resources.Strings.Description;

				protected virtual string NextFile
				{
						get
						{
								// A missing key makes OpenSubKey return null, and the resulting
								// exception lands in the catch. A value that is not a string
								// becomes null through the as cast. Draw treats both null and
								// empty as nothing to show.
								try
								{
										Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
												@"Control Panel\Desktop", false);
										string value = string.Empty;
										value = key.GetValue("NextFile", value) as string;
										key.Close();

										return value;
								}
								catch
								{
										return string.Empty;
								}
						}
				}

				public override void Initialize(PictureBox paintbox, Theme theme, Font font)
				{
						OriginPaintbox = paintbox;
						OriginTheme = theme;
						OriginFont = font;

						PictureBox header = new PictureBox();
						header.Name = "header";
						header.Dock = DockStyle.Top;
						header.Height = font.Height;

						header.Image = new Bitmap(paintbox.Width, font.Height);

						Graphics gr = Graphics.FromImage(header.Image);

						SolidBrush backBrush = new SolidBrush(theme.clBorder);
						SolidBrush foreBrush = new SolidBrush(theme.clText);

						gr.FillRectangle(backBrush, 0, 0, paintbox.Width, font.Height);

						gr.DrawString(Resources.Strings.strNextWallpaper, font, foreBrush, 0, 0);
						gr.Flush();

						foreBrush.Dispose();
						backBrush.Dispose();
						gr.Dispose();

						PictureBox img = new PictureBox();
						img.Name = "image";
						img.Dock = DockStyle.Fill;
						img.SizeMode = PictureBoxSizeMode.Zoom;
						img.BackColor = theme.clBorder;

						Rectangle screenSize = Screen.PrimaryScreen.Bounds;
						// The preview keeps the primary screen's aspect ratio, and the double cast
						// avoids integer division to 0. Example: width 200 on a 1920x1080 screen
						// gives 200 * 0.5625 = 112.5, truncated to 112, plus 1 = 113.
						img.Height = (int)(paintbox.Width * (screenSize.Height / (double)screenSize.Width)) + 1;
						paintbox.Height = header.Height + img.Height;

						// The header is added last so its Top dock is laid out before the Fill,
						// which leaves the image the area beneath the caption.
						paintbox.Controls.Add(img);
						paintbox.Controls.Add(header);
				}

				public override void Draw(PictureBox paintbox, Theme theme, Font font)
				{
						PictureBox img = (PictureBox)paintbox.Controls["image"];
						string imageLocation = this.NextFile;

						if (string.IsNullOrEmpty(imageLocation))
						{
								paintbox.Visible = false;
								return;
						}
						else
								paintbox.Visible = true;

						// Comparing the paths skips the glass-cache update and the image reload on
						// ticks where nothing changed.
						if (imageLocation != img.ImageLocation)
						{
								this.UpdateGlassCache();
								img.ImageLocation = imageLocation;
						}
				}

				public override void Configure()
				{

				}
		}
}
