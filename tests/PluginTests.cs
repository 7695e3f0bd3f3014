/*
 * Drives each plugin as the host would. Host.Start creates and initializes it, the test calls
 * Draw, and then it checks the paintbox's size, colours and child controls, reading private
 * members through Host.Get. Plugins that download are fed by Host.Serve and awaited with
 * Host.WaitFor, which pumps the message loop their completions need. Settings checks build a
 * second instance that reads what the first one stored. Other tests set a registry value, start a
 * process, or reach protected mouse handlers through reflection.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using AsideBarPlugins;
using AsideBarPluginsAPI;
using Microsoft.Win32;
using Xunit;

namespace AsideBar.Tests
{
	public class ClockTests
	{
		[Fact]
		public void DrawsTheDialAndTheHandsInTheThemeColours()
		{
			var paintbox = Host.Paintbox();
			var clock = Host.Start<ClockPlugin>(paintbox);
			clock.Draw(paintbox, Theme.Default, Host.Font);

			// The clock draws a 200 by 160 image and sizes the paintbox to its height, and each
			// hand's theme colour must appear at least once.
			Assert.Equal(200, paintbox.Image.Width);
			Assert.Equal(160, paintbox.Image.Height);
			Assert.Equal(160, paintbox.Height);
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clClockHA));
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clClockMA));
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clClockSA));
		}
	}

	public class DMWallpaperMonitorTests
	{
		[Fact]
		public void ShowsTheNextWallpaperAndHidesWithoutOne()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			// The 8 by 6 image gives a width to wait for once the picture has loaded.
			File.WriteAllBytes(file, Host.Png(new Bitmap(8, 6)));
			var paintbox = Host.Paintbox();
			var monitor = Host.Start<DMWallpaperMonitorPlugin>(paintbox);
			var image = (PictureBox)paintbox.Controls["image"];
			// CreateSubKey opens the key, creating it when it is absent.
			var key = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop");
			try
			{
				key.SetValue("NextFile", file);
				monitor.Draw(paintbox, Theme.Default, Host.Font);
				Assert.True(paintbox.Visible);
				// The plugin's child picture box named image takes the path given in NextFile.
				Assert.Equal(file, image.ImageLocation);
				// The picture loads asynchronously, so the test pumps messages until the
				// 8-pixel-wide image is in.
				Host.WaitFor(() => monitor.CurrentImage != null && monitor.CurrentImage.Width == 8);

				// An empty NextFile hides the paintbox.
				key.SetValue("NextFile", "");
				monitor.Draw(paintbox, Theme.Default, Host.Font);
				Assert.False(paintbox.Visible);
			}
			finally
			{
				// Passing false keeps DeleteValue quiet when the value is already gone.
				key.DeleteValue("NextFile", false);
				key.Close();
			}
		}
	}

	public class FastFlipTests
	{
		/// <summary>
		/// The page holds three thumbs, the second with a placeholder src and its real address in
		/// data. Served at /, it answers any URL whose path is /, since the query is dropped.
		/// </summary>
		const string Page = "<html><body><div id=s1></div>"
			+ "<div class=thumb><a href=\"/view?id=1\"><img src=\"http://fastflip.googlelabs.com/t/1.png\"></a></div>"
			+ "<div class=thumb><a href=\"/view?id=2\"><img src=\"/blank.gif\" data=\"http://fastflip.googlelabs.com/t/2.png\"></a></div>"
			+ "<div class=thumb><a href=\"/view?id=3\"><img src=\"http://fastflip.googlelabs.com/t/3.png\"></a></div>"
			+ "<div id=s3></div></body></html>";

		[Fact]
		public void ShowsOneThumbWithItsLink()
		{
			Host.Serve("/", Page);
			var paintbox = Host.Paintbox();
			var flip = Host.Start<FastFlipPlugin>(paintbox);
			flip.Draw(paintbox, Theme.Default, Host.Font);
			// Which thumb is shown is not fixed, so the id is read back from the address as the
			// one character after the thumb folder; for the second thumb, the expected address can
			// only come from its data attribute.
			Host.WaitFor(() => paintbox.ImageLocation != null);

			string id = paintbox.ImageLocation.Substring("http://fastflip.googlelabs.com/t/".Length, 1);
			Assert.Equal("http://fastflip.googlelabs.com/t/" + id + ".png", paintbox.ImageLocation);
			// Link is the thumb's relative href made absolute on the thumbs' host.
			Assert.Equal("http://fastflip.googlelabs.com/view?id=" + id, Host.Get<string>(flip, "Link"));
		}

		[Fact]
		public void APageWithoutThumbsShowsTheErrorImage()
		{
			Host.Serve("/", "<html><body>closed</body></html>");
			var paintbox = Host.Paintbox();
			var flip = Host.Start<FastFlipPlugin>(paintbox);
			var error = Host.Get<Image>(flip, "ErrorImage");
			flip.Draw(paintbox, Theme.Default, Host.Font);
			// Without thumbs, the paintbox shows the plugin's own ErrorImage object, compared by
			// reference, and holds no address.
			Host.WaitFor(() => paintbox.Image == error);
			Assert.Null(paintbox.ImageLocation);
		}
	}

	public class HddSpaceTests
	{
		[Fact]
		public void DrawsABarOfTwoLinesForEachReadyDrive()
		{
			// Only fixed or removable drives that are ready are expected.
			int drives = DriveInfo.GetDrives().Count(d => (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady);
			var paintbox = Host.Paintbox();
			var hdd = Host.Start<HddSpacePlugin>(paintbox);
			hdd.Draw(paintbox, Theme.Default, Host.Font);

			Assert.NotEqual(0, drives);
			// Two font-high lines per drive plus 2 pixels: with a 14-pixel font and one drive the
			// image is 30 high, and the paintbox is one pixel taller at 31.
			Assert.Equal(Host.Font.Height * drives * 2 + 2, paintbox.Image.Height);
			Assert.Equal(paintbox.Image.Height + 1, paintbox.Height);
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clBorder));
		}
	}

	public class MostActiveProcessListTests
	{
		[Fact]
		public void ListsTheLargestProcessesAndKeepsTheSettingsFormsChoices()
		{
			var paintbox = Host.Paintbox();
			var mapl = Host.Start<MostActiveProcessListPlugin>(paintbox);
			mapl.Draw(paintbox, Theme.Default, Host.Font);
			// Each process takes one font line plus 2 pixels, and the default list shows three.
			int row = Host.Font.Height + 2;
			Assert.Equal(row * 3, paintbox.Height);
			// each listed process has a bar in the border colour on its row, and there are as many as the Count
			var image = (Bitmap)paintbox.Image;
			for (int i = 0; i < 3; i++)
				Assert.Equal(Theme.Default.clBorder.ARGB, image.GetPixel(100, 1 + i * row).ToArgb());

			mapl.Configure();
			var form = Host.Get<Form>(mapl, "configForm");
			var close = form.Controls.OfType<Button>().Single();
			// Every other control must end above the close button's top, so none of them overlaps
			// it.
			Assert.All(form.Controls.Cast<Control>().Where(c => c != close), c => Assert.True(c.Bottom <= close.Top, c.Text));
			var combos = form.Controls.OfType<ComboBox>().ToList();
			// Contains uses Equals, which is false between different boxed types, so the byte 5
			// and the ushort 60 pick out the count box and the interval box. Choosing a count
			// resizes the paintbox at once.
			combos.Single(c => c.Items.Contains((byte)5)).SelectedItem = (byte)5;
			Assert.Equal(row * 5, paintbox.Height);
			// Showing virtual memory gives each process two lines: (2 * font height + 2) * 5.
			form.Controls.OfType<CheckBox>().Single(c => c.Checked == false).Checked = true; // virtual memory
			Assert.Equal((Host.Font.Height * 2 + 2) * 5, paintbox.Height);
			form.Controls.OfType<CheckBox>().Last(c => c.Checked).Checked = false; // priority
			// 60 is picked as a ushort, the type UpdateInterval holds.
			combos.Single(c => c.Items.Contains((ushort)60)).SelectedItem = (ushort)60;
			// Closing through the button disposes the form.
			close.PerformClick();
			Assert.True(form.IsDisposed);

			// A fresh instance reads the stored settings: five two-line rows, an interval of 60,
			// and the priority flag saved as the string False.
			var again = Host.Start<MostActiveProcessListPlugin>();
			Assert.Equal((Host.Font.Height * 2 + 2) * 5, Host.Get<PictureBox>(again, "OriginPaintbox").Height);
			Assert.Equal(60, again.UpdateInterval);
			Assert.Equal("False", again.GetProperty("MostActiveProcessListPlugin_ShowPriority", null));
		}
	}

	public class NotesTests
	{
		[Fact]
		public void TypedTextIsKeptForTheNextRun()
		{
			var paintbox = Host.Paintbox();
			Host.Start<NotesPlugin>(paintbox);
			// Setting the text alone must store it, and the second instance shows it on its own
			// paintbox.
			paintbox.Controls.OfType<RichTextBox>().Single().Text = "buy milk\nand bread";

			var next = Host.Paintbox();
			Host.Start<NotesPlugin>(next);
			Assert.Equal("buy milk\nand bread", next.Controls.OfType<RichTextBox>().Single().Text);
		}
	}

	public class ProgrammableWebApisTests
	{
		[Fact]
		public void RecoloursTheChart()
		{
			// Pixel (0, 0) is white and (1, 0) is dark, while the rest of a new Bitmap is
			// transparent black.
			var chart = new Bitmap(4, 2);
			chart.SetPixel(0, 0, Color.White);
			chart.SetPixel(1, 0, Color.FromArgb(0x20, 0x30, 0x40));
			Host.Serve("/images/charts/Top10APIsAlltime.png", Host.Png(chart));
			var paintbox = Host.Paintbox();
			var apis = Host.Start<ProgrammableWebApisPlugin>(paintbox);
			apis.Initialize(paintbox, Theme.Default, Host.Font); // again, as after a change of theme
			apis.Draw(paintbox, Theme.Default, Host.Font);
			// Waiting for the white pixel to become the theme's border colour shows the
			// recolouring has run.
			Host.WaitFor(() => paintbox.Image != null && paintbox.Image.Width == 4
				&& ((Bitmap)paintbox.Image).GetPixel(0, 0).ToArgb() == Theme.Default.clBorder.ARGB);

			// Other colours are inverted: 0xFF minus 0x20, 0x30 and 0x40 gives 0xDF, 0xCF and
			// 0xBF.
			Assert.Equal(Color.FromArgb(0xDF, 0xCF, 0xBF).ToArgb(), ((Bitmap)paintbox.Image).GetPixel(1, 0).ToArgb());
		}
	}

	public class RssNewsTests
	{
		const string Feed = "<?xml version=\"1.0\"?>\n<rss version=\"2.0\">\n  <channel>\n    <title>News</title>\n"
			+ "    <item>\n      <title>First</title>\n      <link>http://news.test/1</link>\n    </item>\n"
			+ "    <item>\n      <title>Second</title>\n      <link>http://news.test/2</link>\n    </item>\n  </channel>\n</rss>\n";

		static Image Show(RssNewsPlugin rss, string url)
		{
			// OriginPaintbox is the protected property that Initialize sets, reached here through
			// reflection.
			var paintbox = Host.Get<PictureBox>(rss, "OriginPaintbox");
			var old = paintbox.Image;
			rss.Url = url;
			rss.Draw(paintbox, Theme.Default, Host.Font);
			// A new Image object marks the end of the download that Draw started.
			Host.WaitFor(() => paintbox.Image != old);
			// The clone keeps the picture comparable even if the plugin later replaces or disposes
			// its image.
			return (Image)paintbox.Image.Clone();
		}

		[Fact]
		public void DrawsAnItemsTitleAndKeepsItsLinkOrTheErrorText()
		{
			Host.Serve("/feed.rss", Feed);
			Host.Serve("/empty.rss", "<rss><channel><title>News</title></channel></rss>");
			var rss = Host.Start<RssNewsPlugin>();
			// A missing feed, which gets a 404, and a feed with no items must draw the same error
			// picture and leave no link.
			var error = Show(rss, Host.Url + "/missing.rss");
			Assert.True(Host.Same(error, Show(rss, Host.Url + "/empty.rss")));
			Assert.Null(Host.Get<string>(rss, "Link"));

			// The item shown is not fixed, so ten draws check that each one gives a title picture
			// and one of the two links.
			for (int i = 0; i < 10; i++)
			{
				Assert.False(Host.Same(error, Show(rss, Host.Url + "/feed.rss")));
				Assert.Contains(Host.Get<string>(rss, "Link"), new[] { "http://news.test/1", "http://news.test/2" });
			}

			// a Draw while the last download runs waits for the next; Initialize again leaves no disposed picture to paint
			var paintbox = Host.Get<PictureBox>(rss, "OriginPaintbox");
			rss.Draw(paintbox, Theme.Default, Host.Font);
			rss.Draw(paintbox, Theme.Default, Host.Font);
			rss.Initialize(paintbox, Theme.Default, Host.Font);
			// Painting the paintbox fails if it still holds a disposed image.
			paintbox.DrawToBitmap(new Bitmap(paintbox.Width, paintbox.Height), paintbox.ClientRectangle);
			// Waiting until the web client is idle keeps this download from running into the next
			// test.
			Host.WaitFor(() => !Host.Get<WebClient>(rss, "net").IsBusy);
		}

		[Theory]
		[InlineData(" www.onliner.by/rss/news.rss/ ", "http://www.onliner.by/rss/news.rss")]
		[InlineData("https://news.test/feed:", "https://news.test/feed")]
		[InlineData("  ", "http://www.onliner.by/rss/news.rss")]
		[InlineData("my feed", "http://my feed")]
		public void TheSettingsFormTidiesTheUrl(string typed, string kept)
		{
			var rss = Host.Start<RssNewsPlugin>();
			rss.Url = "http://news.test/old";
			rss.Configure();
			Host.Get<TextBox>(rss, "tbUrl").Text = typed;
			Host.Get<Form>(rss, "configForm").Controls.OfType<Button>().Single().PerformClick();

			Assert.Equal(kept, rss.Url);
			// A fresh instance reads the same tidied URL from the stored settings.
			Assert.Equal(kept, Host.Start<RssNewsPlugin>().Url);
			Host.WaitFor(() => !Host.Get<WebClient>(rss, "net").IsBusy);
		}
	}

	public class SlideShowTests
	{
		// counts the pictures that it is asked to show
		public class Counting : SlideShowPlugin
		{
			/// <summary>
			/// Counts Draw calls, so the redraw caused by a click can be seen.
			/// </summary>
			public int Draws;

			public override void Draw(PictureBox paintbox, Theme theme, Font font)
			{
				Draws++;
				base.Draw(paintbox, theme, font);
			}
		}

		[Fact]
		public void ShowsAPictureOfTheFolderTreeAndKeepsOnlyAFolderThatExists()
		{
			string folder = Path.Combine(Host.Temp, "slides");
			Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));
			// Every file holds PNG bytes, yet the expected list keeps only the .png, .jpg and .bmp
			// files from all depths and drops the .gif and the .txt.
			foreach (var name in new[] { "a.png", "sub/b.jpg", "sub/deeper/c.bmp", "d.gif", "notes.txt" })
				File.WriteAllBytes(Path.Combine(folder, name), Host.Png(new Bitmap(4, 2)));
			var show = new Counting { Folder = folder };
			var paintbox = Host.Paintbox();
			show.Initialize(paintbox, Theme.Default, Host.Font);

			var files = Host.Get<System.Collections.Generic.List<string>>(show, "Files");
			// Files come in this order: the top folder's, then sub, then sub/deeper.
			Assert.Equal(new[] { "a.png", "sub/b.jpg", "sub/deeper/c.bmp" }.Select(n => Path.Combine(folder, n)), files);
			show.Draw(paintbox, Theme.Default, Host.Font);
			Assert.Contains(paintbox.ImageLocation, files);

			// The first entry, a folder that does not exist, is rejected, and the second is kept,
			// as a fresh instance then shows.
			foreach (var typed in new[] { Path.Combine(folder, "none"), Path.Combine(folder, "sub") })
			{
				show.Configure();
				Host.Get<ComboBox>(show, "tbDirectory").Text = typed;
				Host.Get<Form>(show, "configForm").Controls.OfType<Button>().Single().PerformClick();
			}
			Assert.Equal(Path.Combine(folder, "sub"), new Counting().Folder);

			// started again by the settings form, it still shows one other picture for a middle click
			Host.WaitFor(() => paintbox.Image != null && paintbox.Image != paintbox.InitialImage);
			int draws = show.Draws;
			// OnMouseClick is protected, so reflection fires the middle click, which must cause
			// exactly one more Draw.
			typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(paintbox, new object[] { new MouseEventArgs(MouseButtons.Middle, 1, 0, 0, 0) });
			Assert.Equal(draws + 1, show.Draws);
		}
	}

	public class WMPBridgeTests
	{
		// counts the commands that would go to the player
		public class Counting : WMPBridgePlugin
		{
			public int Sent;

			/// <summary>
			/// Counts each command instead of sending it.
			/// </summary>
			public override void SendCommandToWMP(int command)
			{
				Sent++;
			}
		}

		[Fact]
		public void ShowsItsSevenButtonsWhilePlayerRunsAndStepsTheVolumeOncePerNotch()
		{
			var paintbox = Host.Paintbox();
			var bridge = Host.Start<Counting>(paintbox);
			// There must be seven buttons, all inside the paintbox's client area.
			Assert.Equal(7, paintbox.Controls.OfType<PictureBox>().Count());
			Assert.All(paintbox.Controls.OfType<PictureBox>(), button => Assert.True(paintbox.ClientRectangle.Contains(button.Bounds)));

			// One notch, a delta of MouseWheelScrollDelta, on the sixth button must send exactly
			// one command and mark the event handled.
			var notch = new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, SystemInformation.MouseWheelScrollDelta);
			typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(paintbox.Controls[5], new object[] { notch });
			Assert.Equal(1, bridge.Sent);
			Assert.True(notch.Handled); // the bar under the button takes it no further

			string player = Path.Combine(Host.Temp, "wmplayer");
			// A copy of sleep named wmplayer runs for 60 seconds, so a process of that name exists
			// while Draw looks for one.
			File.Copy("/bin/sleep", player, true);
			var process = Process.Start(player, "60");
			try
			{
				Host.WaitFor(() => Process.GetProcessesByName("wmplayer").Length > 0);
				bridge.Draw(paintbox, Theme.Default, Host.Font);
				Assert.True(paintbox.Visible);
			}
			finally
			{
				// Once the process has been killed and has exited, Draw hides the paintbox again.
				process.Kill();
				process.WaitForExit();
			}
			bridge.Draw(paintbox, Theme.Default, Host.Font);
			Assert.False(paintbox.Visible);
		}
	}
}
