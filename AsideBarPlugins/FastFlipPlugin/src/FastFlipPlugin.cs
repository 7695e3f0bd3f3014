using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using AsideBarPlugins.Resources;
using AsideBarPluginsAPI;
using taltetix.Imagine;

namespace AsideBarPlugins
{
	/// <summary>
	/// Shows a random thumbnail scraped from the page. A left click opens the linked story.
	/// </summary>
	[AsideBarPluginMarker]
	public class FastFlipPlugin : AsideBarPlugin
	{
		protected static readonly string name = "Google Fast Flip";
		protected static readonly string descr = Strings.Description;

		const string Url = "http://fastflip.googlelabs.com";
		/// <summary>
		/// Ticks modulo Int32.MaxValue keeps the seed within int range and non-negative.
		/// </summary>
		protected static Random rnd = new Random((int)(DateTime.Now.Ticks % Int32.MaxValue));
		protected WebClient net = new WebClient();

		public FastFlipPlugin() : base()
		{
			net.DownloadStringCompleted += net_DownloadStringCompleted;
		}

		#region Public Properties

		/// <summary>Plugin name.</summary>
		/// <returns>Plugin name.</returns>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>Plugin description.</summary>
		/// <returns>Plugin description.</returns>
		public override string Description
		{
			get { return descr; }
		}

		/// <summary>Delay between sequential drawings.</summary>
		/// <returns>Plugin drawing delay, never less than 60.</returns>
		public override ushort UpdateInterval
		{
			// The minimum of 60 is enforced on both read and write, so a smaller stored value
			// still reads as 60.
			get { return Math.Max(base.UpdateInterval, (ushort)60); }
			set { base.UpdateInterval = Math.Max(value, (ushort)60); }
		}

		#endregion

		#region Public Methods

		/// <summary>Initializes the plugin.</summary>
		/// <param name="paintbox">The paintbox.</param>
		/// <param name="theme">The theme.</param>
		/// <param name="font">The font.</param>
		public override void Initialize(PictureBox paintbox, Theme theme, Font font)
		{
			OriginPaintbox = paintbox;
			OriginTheme = theme;
			OriginFont = font;

			if (paintbox.Image != null)
				paintbox.Image.Dispose();
			paintbox.BackColor = theme.clBorder;
			paintbox.Height = (int)(paintbox.Width * 1.1);
			paintbox.SizeMode = PictureBoxSizeMode.CenterImage;

			paintbox.MouseClick += paintbox_Click;

			ErrorImage = new Bitmap(OriginPaintbox.Width, OriginPaintbox.Height);

			Graphics g = Graphics.FromImage(ErrorImage);
			Brush br = new SolidBrush(OriginTheme.clBorder),
				  br2 = new SolidBrush(OriginTheme.clText);
			g.FillRectangle(br, 0, 0, ErrorImage.Width, ErrorImage.Height);
			g.DrawString(Strings.Error, OriginFont, br2, new RectangleF(0, 0, ErrorImage.Width, ErrorImage.Height));
			br2.Dispose();
			br.Dispose();
			g.Dispose();

			// One bitmap serves as both initial and error image, so a failed load shows
			// Strings.Error.
			paintbox.InitialImage = paintbox.ErrorImage = ErrorImage;
		}

		/// <summary>Draws the plugin.</summary>
		/// <param name="paintbox">The paintbox.</param>
		/// <param name="theme">The theme.</param>
		/// <param name="font">The font.</param>
		public override void Draw(PictureBox paintbox, Theme theme, Font font)
		{
			// Only starts the download. The image changes later, in net_DownloadStringCompleted.
			net.DownloadStringAsync(new Uri(Url), this);
		}

		#endregion

		#region Nested Properties

		/// <summary>Flip link.</summary>
		/// <value>Flip link.</value>
		/// <returns>Flip link.</returns>
		protected virtual string Link
		{
			get;
			set;
		}

		/// <summary>Error Image.</summary>
		/// <value>Error Image.</value>
		/// <returns>Error Image.</returns>
		protected virtual Image ErrorImage
		{
			get;
			set;
		}

		#endregion

		#region Nested Methods

		/// <summary>Changes the bitmap.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Net.DownloadStringCompletedEventArgs" /> instance containing the event data.</param>
		protected virtual void net_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			try
			{
				string html = e.Result;
				// Cuts the HTML to the span between the first thumb div and the s3 div. A missing
				// marker makes IndexOf return -1, Substring throws, and the catch shows
				// ErrorImage.
				html = html.Substring(html.IndexOf("<div class=thumb>"));
				html = html.Substring(0, html.IndexOf("<div id=s3>"));

				// Each piece after the split is one thumbnail block. If there are none, indexing
				// throws and falls into the catch.
				string[] images = html.Split(new string[] { "<div class=thumb>" }, StringSplitOptions.RemoveEmptyEntries);
				string randomImage = images[rnd.Next(images.Length)];

				// Extracting link
				string link = randomImage.Substring(randomImage.IndexOf("/view?"));
				link = link.Substring(0, link.IndexOf('\"'));
				Link = Url + link;

				// Extracting URL
				string token = (randomImage.Contains("data=\"") ? "data=\"" : "src=\"");
				string img = randomImage.Substring(randomImage.IndexOf(token) + token.Length);
				img = img.Substring(0, img.IndexOf('\"'));
				OriginPaintbox.ImageLocation = img;
			}
			catch
			{
				// The location is cleared first so the assigned ErrorImage is not replaced by a
				// load.
				OriginPaintbox.ImageLocation = null;
				OriginPaintbox.Image = ErrorImage;
			}
		}

		/// <summary>Handles the paintbox click.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs" /> instance containing the event data.</param>
		protected virtual void paintbox_Click(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;

			try
			{
				// Link is null until a download succeeds. The exception Process.Start then throws
				// is swallowed.
				System.Diagnostics.Process.Start(Link);
			}
			catch { }
		}

		#endregion

	}
}
