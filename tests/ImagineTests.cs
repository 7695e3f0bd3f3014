/*
 * Checks the taltetix.Imagine library on small pictures built from Color arrays indexed [x, y].
 * The tests cover the Picture conversions, cropping and drawing, the filters' per-pixel and
 * neighbourhood rules, the multicore path, Sprite loading and ticking, and Scene composition. Row
 * and Filled build the inputs, and FilterTests.Apply runs one filter over a single row and reads
 * the row back in order. Color here is the library's type, which the helpers convert both from and
 * to int ARGB values.
 */
using System;
using System.Drawing;
using System.IO;
using taltetix.Imagine;
using taltetix.Imagine.Filtering;
using Xunit;
using Color = taltetix.Imagine.Color;

namespace AsideBar.Tests
{
	public class PictureTests
	{
		// A picture of one row, or of the given colours by x and y
		internal static Picture Row(params int[] argb)
		{
			// A row is argb.Length pixels wide and one pixel high, so Row(a, b) puts a at (0, 0)
			// and b at (1, 0).
			var colors = new Color[argb.Length, 1];
			for (int x = 0; x < argb.Length; x++)
				colors[x, 0] = argb[x];
			return new Picture(colors);
		}

		internal static Picture Filled(int width, int height, Color color)
		{
			var colors = new Color[width, height];
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
					colors[x, y] = color;
			return new Picture(colors);
		}

		[Fact]
		public void BitmapToPictureAndBackKeepsEveryPixel()
		{
			var bitmap = new Bitmap(3, 2);
			for (int x = 0; x < 3; x++)
				for (int y = 0; y < 2; y++)
					bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(100 + x * 50, 10 * x, 20 * y, 200));
			// Both conversions are implicit: Bitmap to Picture here, and Picture back to Bitmap on
			// the next line.
			Picture picture = bitmap;
			Bitmap back = picture;

			Assert.Equal(3, picture.Width);
			Assert.Equal(2, picture.Height);
			for (int x = 0; x < 3; x++)
				for (int y = 0; y < 2; y++)
				{
					Assert.Equal(bitmap.GetPixel(x, y).ToArgb(), picture.ColorPoints[x, y].ARGB);
					Assert.Equal(bitmap.GetPixel(x, y).ToArgb(), back.GetPixel(x, y).ToArgb());
				}
		}

		[Fact]
		public void CropKeepsTheAreaAndDrawToSkipsTheTransparentColour()
		{
			var colors = new Color[4, 3];
			for (int x = 0; x < 4; x++)
				for (int y = 0; y < 3; y++)
					colors[x, y] = Color.FromArgb((byte)x, (byte)y, 9);
			var picture = new Picture(colors);
			// The arguments are x, y, width, height, giving the 2 by 2 area from (1, 1); the new
			// (0, 0) holds the old (1, 1) and the new (1, 1) the old (2, 2).
			picture.Crop(1, 1, 2, 2);
			Assert.Equal(2, picture.Width);
			Assert.Equal(Color.FromArgb(1, 1, 9), picture.ColorPoints[0, 0]);
			Assert.Equal(Color.FromArgb(2, 2, 9), picture.ColorPoints[1, 1]);

			var sprite = Row(Color.White, Color.Transparent);
			var destination = Filled(3, 1, Color.Black);
			// Drawn at x = 1, the white pixel lands on (1, 0) and the transparent one is skipped,
			// leaving (2, 0) black.
			sprite.DrawTo(destination, 1, 0);
			Assert.Equal(new[] { Color.Black, Color.Black, Color.White }, new[] { destination.ColorPoints[0, 0], destination.ColorPoints[2, 0], destination.ColorPoints[1, 0] });

			// half outside the destination, on either side: only the part inside is drawn
			var edge = Row(Color.Black, Color.White);
			edge.DrawTo(destination, -1, 0);
			edge.DrawTo(destination, 2, 0);
			// At x = -1 only the white half lands, on (0, 0); at x = 2 only the black half lands,
			// on (2, 0); (1, 0) keeps the white from the earlier draw.
			Assert.Equal(new[] { Color.White, Color.White, Color.Black }, new[] { destination.ColorPoints[0, 0], destination.ColorPoints[1, 0], destination.ColorPoints[2, 0] });
		}
	}

	public class FilterTests
	{
		static Color Rgb(int r, int g, int b)
		{
			return Color.FromArgb((byte)r, (byte)g, (byte)b);
		}

		static Color[] Apply(PictureFilter filter, params Color[] colors)
		{
			// Row takes ints, so each colour goes in as its ARGB value.
			var picture = PictureTests.Row(Array.ConvertAll(colors, c => c.ARGB));
			filter.Apply(picture);
			var result = new Color[colors.Length];
			for (int x = 0; x < colors.Length; x++)
				result[x] = picture.ColorPoints[x, 0];
			return result;
		}

		[Fact]
		public void PixelFiltersFollowTheirRules()
		{
			// Worked values: gray 60 is the mean (30 + 60 + 90) / 3, and the inverse is 255 minus
			// each channel, giving 225, 195, 165.
			Assert.Equal(new[] { Rgb(60, 60, 60) }, Apply(new GrayFilter(), Rgb(30, 60, 90)));
			Assert.Equal(new[] { Rgb(225, 195, 165) }, Apply(new InverseFilter(), Rgb(30, 60, 90)));
			// Under the default threshold, 127 gives black and 128 gives white; with a threshold
			// of 200, 150 falls below it and gives black.
			Assert.Equal(new[] { Color.Black, Color.White }, Apply(new BlackWhiteFilter(), Rgb(127, 127, 127), Rgb(128, 128, 128)));
			Assert.Equal(new[] { Color.Black }, Apply(new BlackWhiteFilter(200), Rgb(150, 150, 150)));
			// The channel filter copies the chosen channel into all three: green gives 60 and blue
			// gives 90.
			Assert.Equal(new[] { Rgb(60, 60, 60) }, Apply(new ChannelFilter(ColorChannels.G), Rgb(30, 60, 90)));
			Assert.Equal(new[] { Rgb(90, 90, 90) }, Apply(new ChannelFilter(ColorChannels.B), Rgb(30, 60, 90)));
			// A channel above both others rises to 255, while (100, 100, 50), with no single
			// highest channel, is left as it is.
			Assert.Equal(new[] { Rgb(255, 10, 10), Rgb(10, 255, 10), Rgb(10, 10, 255), Rgb(100, 100, 50) },
				Apply(new ColorRiseFilter(), Rgb(200, 10, 10), Rgb(10, 200, 10), Rgb(10, 10, 200), Rgb(100, 100, 50)));
		}

		[Fact]
		public void BlurAveragesTheNeighboursAndBlackWhiteBlurTakesTheMajority()
		{
			var picture = PictureTests.Filled(5, 5, Color.Black);
			picture.ColorPoints[2, 2] = Rgb(90, 90, 90);
			new BlurFilter().Apply(picture);
			// 90 / 9 = 10, and the centre and its diagonal neighbours all end at 10. This holds
			// only if each average is taken from the unblurred values, because otherwise the
			// centre would also count the 10s already written around it.
			Assert.Equal(Rgb(10, 10, 10), picture.ColorPoints[2, 2]);
			Assert.Equal(Rgb(10, 10, 10), picture.ColorPoints[1, 1]);
			Assert.Equal(Rgb(10, 10, 10), picture.ColorPoints[3, 3]);

			// in a region from the corner: the corner is blurred, and nothing right of the region is
			picture = PictureTests.Filled(5, 5, Color.Black);
			picture.ColorPoints[0, 0] = Rgb(40, 40, 40);
			picture.ColorPoints[2, 2] = Rgb(90, 90, 90);
			// The region's columns stop before x = 2. The corner's 40 becomes 10, which is 40 / 4
			// over the four pixels a corner's neighbourhood holds, and (2, 2) keeps its 90.
			new BlurFilter().Apply(0, 0, 2, 5, picture);
			Assert.Equal(new[] { Rgb(10, 10, 10), Rgb(90, 90, 90) }, new[] { picture.ColorPoints[0, 0], picture.ColorPoints[2, 2] });

			var filter = new BlackWhiteBlurFilter();
			var red = Rgb(255, 0, 0);
			// The first argument is the colour kept when no majority wins: two whites against one
			// black give white, while one white with one black, or two whites alone, keep red.
			Assert.Equal(Color.White, filter.GetMostIntensiveColor(red, Color.White, Color.White, Color.Black));
			Assert.Equal(red, filter.GetMostIntensiveColor(red, Color.White, Color.Black));
			Assert.Equal(red, filter.GetMostIntensiveColor(red, Color.White, Color.White));
			picture = PictureTests.Filled(4, 4, Color.White); // (2, 2) is the last pixel inside the edges
			picture.ColorPoints[2, 2] = picture.ColorPoints[1, 1] = picture.ColorPoints[2, 1] = picture.ColorPoints[3, 1] = Color.Black;
			// Of the eight neighbours of (2, 2), the three above are black and five are white, so
			// the black centre turns white.
			filter.Apply(picture);
			Assert.Equal(Color.White, picture.ColorPoints[2, 2]);
		}

		[Fact]
		public void FillFiltersReplaceOnlyWhatTheirThresholdsAllow()
		{
			var red = Rgb(255, 0, 0);
			var picture = PictureTests.Filled(3, 3, red);
			picture.ColorPoints[0, 0] = picture.ColorPoints[1, 0] = picture.ColorPoints[2, 0] = picture.ColorPoints[1, 1] = Color.Transparent;
			// The centre hole has five red neighbours and is filled, while the transparent top row
			// on the edge stays.
			new RoundFillFilter().Apply(picture);
			Assert.Equal(red, picture.ColorPoints[1, 1]);
			Assert.Equal(Color.Transparent, picture.ColorPoints[1, 0]);

			var row = new Color[12];
			for (int x = 0; x < 12; x++)
				row[x] = x < 10 ? Color.Transparent : red;
			row[11] = Color.Transparent;
			// The single transparent pixel after the red at x = 10 is filled, while the ten-pixel
			// transparent run stays, even its end next to the red.
			var refilled = Apply(new RefillFilter(), row);
			Assert.Equal(new[] { Color.Transparent, Color.Transparent, red, red }, new[] { refilled[0], refilled[9], refilled[10], refilled[11] });
		}

		[Fact]
		public void NoiseAndStressClearSmallAreasAndNoisyCubes()
		{
			var red = Rgb(255, 0, 0);
			var row = new Color[12];
			for (int x = 0; x < 12; x++)
				row[x] = x < 10 ? red : Color.Black;
			row[11] = Rgb(0, 255, 0);
			// The lone green pixel at the end becomes the given black, and the ten-pixel red run
			// is kept.
			var denoised = Apply(new NoiseFilter(Color.Black, 0.1), row);
			Assert.Equal(new[] { red, red, Color.Black }, new[] { denoised[0], denoised[9], denoised[11] });

			var blue = Rgb(0, 0, 255);
			var picture = PictureTests.Filled(9, 9, Rgb(128, 128, 128));
			picture.ColorPoints[6, 6] = Color.White;
			// With a cube size of 4, the expected colours place the changed cube at 5 to 8 on both
			// axes around the white pixel: its corner (5, 5), the white pixel and (8, 8) turn
			// blue, while (4, 4) just outside keeps its grey.
			new StressFilter(blue, 0.1, 4).Apply(picture);
			Assert.Equal(new[] { blue, blue, blue }, new[] { picture.ColorPoints[5, 5], picture.ColorPoints[6, 6], picture.ColorPoints[8, 8] });
			Assert.Equal(Rgb(128, 128, 128), picture.ColorPoints[4, 4]);
		}

		[Fact]
		public void TheMulticorePathGivesTheSameResult()
		{
			// A fixed seed gives the same colours on every run.
			var random = new Random(5);
			var colors = new Color[7, 3];
			for (int x = 0; x < 7; x++)
				for (int y = 0; y < 3; y++)
					colors[x, y] = Rgb(random.Next(256), random.Next(256), random.Next(256));
			// Each picture gets its own clone, so the two never share one array.
			var single = new Picture((Color[,])colors.Clone());
			var multi = new Picture((Color[,])colors.Clone());
			new InverseFilter().Apply(single);
			// The flag is static, so it is set to false only around this call and set back to true
			// in finally, and the other tests run with it true.
			PictureFilter.SupressMulticoreSupport = false;
			try
			{
				new InverseFilter().Apply(multi);
			}
			finally
			{
				PictureFilter.SupressMulticoreSupport = true;
			}
			// Equal on the two 2D arrays compares them element by element.
			Assert.Equal(single.ColorPoints, multi.ColorPoints);
		}
	}

	public class SpriteTests
	{
		[Fact]
		public void LoadTakesTheFramesOfAFolder()
		{
			string folder = Path.Combine(Host.Temp, "frames");
			Directory.CreateDirectory(folder);
			for (int i = 0; i < 2; i++)
			{
				var frame = new Bitmap(2, 2);
				// Frame i gets red i at (0, 0), fully opaque, so the two frames differ and the
				// loaded transparency can be checked against frame 0's corner.
				frame.SetPixel(0, 0, System.Drawing.Color.FromArgb(255, i, 0, 0));
				frame.Save(Path.Combine(folder, i + ".png"));
			}

			// With both flags true, the two files give four frames played forth and back as 0, 1,
			// 1, 0, and the transparent colour is taken from the first frame's top-left pixel.
			var sprite = Sprite.Load(folder, 3, true, true);
			Assert.Equal(4, sprite.FrameCount);
			Assert.Same(sprite.Frames[0], sprite.Frames[3]);
			Assert.Same(sprite.Frames[1], sprite.Frames[2]);
			Assert.Equal(sprite.Frames[0].ColorPoints[0, 0], sprite.Transparency);
			Assert.Equal(3, sprite.FrameChangeThreshold);

			// With both flags false, each file is loaded once and the transparency stays
			// Color.Transparent.
			sprite = Sprite.Load(folder, 0, false, false);
			Assert.Equal(2, sprite.FrameCount);
			Assert.Equal(Color.Transparent, sprite.Transparency);
		}

		[Fact]
		public void TicksMoveAndAnimateOnTheirThresholds()
		{
			var frames = new System.Collections.Generic.List<Picture> { PictureTests.Row(Color.White), PictureTests.Row(Color.Black) };
			// Of four ticks, the second and fourth report a change and each moves the sprite one
			// pixel, so X ends at 2; this movable sprite stays on frame 0.
			var mover = new Sprite(SpriteType.Movable, MovementType.Front, true, 1, 0, frames);
			Assert.Equal(new[] { false, true, false, true }, new[] { mover.Tick(), mover.Tick(), mover.Tick(), mover.Tick() });
			Assert.Equal(2f, mover.Location.X);
			Assert.Equal(0, mover.CurrentFrameIndex);

			// Thresholds of 0 make every tick a change, so the frame index goes 0, 1 and wraps
			// back to 0, while this animated sprite stays at x = 0.
			var animated = new Sprite(SpriteType.Animated, MovementType.Front, true, 0, 0, frames);
			Assert.True(animated.Tick());
			Assert.Equal(1, animated.CurrentFrameIndex);
			animated.Tick();
			Assert.Equal(0, animated.CurrentFrameIndex);
			Assert.Equal(0f, animated.Location.X);
			var destination = PictureTests.Filled(1, 1, Color.Transparent);
			// DrawTo draws the frame it is given, black here, although the current frame is the
			// white frame 0.
			animated.DrawTo(frames[1], destination, 0, 0);
			Assert.Equal(Color.Black, destination.ColorPoints[0, 0]);
			// A static sprite's tick reports no change.
			Assert.False(new Sprite(SpriteType.Static, MovementType.Front, true, 0, 0, frames).Tick());
		}

		[Fact]
		public void SceneTickComposesAFilteredFrameOnlyWhenSomethingMoved()
		{
			var background = PictureTests.Filled(3, 1, Color.Black);
			var scene = new Scene(background);
			scene.Filters.Add(new InverseFilter());
			int changes = 0;
			scene.OnFrameChanged += () => changes++;
			var still = new Sprite(SpriteType.Static, MovementType.Front, true, 0, 0, new System.Collections.Generic.List<Picture> { PictureTests.Row(Color.White) });
			scene.Sprites.Add(still);
			// Nothing moved, so no frame is composed: LastFrame is the background object itself,
			// and the event is not raised.
			Assert.False(scene.Tick());
			Assert.Same(background, scene.LastFrame);
			Assert.Equal(0, changes);

			// Once movable, one tick moves the white sprite to x = 1; black, white, black inverted
			// by the filter gives white, black, white.
			still.Type = SpriteType.Movable;
			Assert.True(scene.Tick());
			Assert.Equal(1, changes);
			Assert.Equal(new[] { Color.White, Color.Black, Color.White }, new[] { scene.LastFrame.ColorPoints[0, 0], scene.LastFrame.ColorPoints[1, 0], scene.LastFrame.ColorPoints[2, 0] });
			// The background itself is untouched, so the frame was composed on a copy.
			Assert.Equal(Color.Black, background.ColorPoints[1, 0]);
		}
	}
}
