using System.Drawing;
using AsideBarPlugins;
using AsideBarPluginsAPI;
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

			Assert.Equal(200, paintbox.Image.Width);
			Assert.Equal(160, paintbox.Image.Height);
			Assert.Equal(160, paintbox.Height);
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clClockHA));
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clClockMA));
			Assert.NotEqual(0, Host.Count(paintbox.Image, Theme.Default.clClockSA));
		}
	}
}
