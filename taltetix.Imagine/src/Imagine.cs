/*
 * Defines a family of pixel filters that work on a Picture's ColorPoints grid, plus a Scene that
 * composes sprites and filters into frames. Every filter goes through PictureFilter.Apply, which
 * chooses between a single-threaded pass and a threaded pass split by columns. It repeats the
 * region pass for filters whose effect builds up over cycles, then calls the subclass's region
 * Apply with half-open ranges [sx, fx) and [sy, fy). Several filters read from a cloned snapshot
 * so their own writes do not feed back into the same pass, while others edit in place so earlier
 * writes influence later pixels. Scene.Tick rebuilds LastFrame from the background, draws the
 * sprites, then runs its Filters in list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Threading;

namespace taltetix.Imagine
{
	#region Filtering

	namespace Filtering
	{
		/// <summary>
		/// Subclasses supply only the region Apply; the base overloads handle looping over
		/// pictures, repeating cycles and splitting work across threads.
		/// </summary>
		public abstract class PictureFilter : IPictureFilter
		{
			public virtual bool MultipleCyclesEffect
			{
				get
				{
					return false;
				}
			}

			public virtual bool MulticoreSupport
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// The base getter always reports one and the setter discards the value; filters that
			/// want a configurable count override both accessors.
			/// </summary>
			public virtual int Cycles
			{
				get
				{
					return 1;
				}

				set
				{
				}
			}

			public static bool SupressMulticoreSupport { get; set; }

			/// <summary>
			/// The flag is static and shared by every filter. The static constructor sets it to
			/// true, so the threaded path in Apply stays off until code clears this flag.
			/// </summary>
			static PictureFilter()
			{
				SupressMulticoreSupport = true;
			}

			protected PictureFilter()
			{
			}

			/// <summary>
			/// Joins each worker that is still running, so the caller returns only after every
			/// column strip has been processed.
			/// </summary>
			protected virtual void WaitThreads(List<Thread> threads)
			{
				foreach (Thread thread in threads)
					if (thread.IsAlive)
						thread.Join();
			}

			/// <summary>
			/// Splits the picture into vertical strips, one per logical processor, each covering
			/// the full height. The first ProcessorCount - 1 strips are fragment columns wide, and
			/// the last runs to picture.Width to absorb the remainder. Example: width 10 on 4
			/// processors gives fragment 2 and strips [0,2), [2,4), [4,6) and [6,10). If the width
			/// is below the processor count, fragment is 0, the early strips are empty and the last
			/// thread does all the work.
			/// </summary>
			protected virtual void RunXCores(Picture picture, int cycles)
			{
				var threads = new List<Thread>();
				Thread singleCoreThread;
				int cores = Environment.ProcessorCount;

				int fragment = picture.Width / cores;

				cores--;

				for (int i = 0; i < cores; i++)
				{
					int offset = fragment * i;

					singleCoreThread = new Thread(ThreadRunner);
					// Background threads do not keep the process alive, but WaitThreads below
					// still blocks until they finish.
					singleCoreThread.IsBackground = true;
					singleCoreThread.Start(new FilterThreadParameters(cycles, offset, 0, offset + fragment, picture.Height, picture));

					threads.Add(singleCoreThread);
				}

				int lastFragment = fragment * cores;
				singleCoreThread = new Thread(ThreadRunner);
				singleCoreThread.IsBackground = true;
				singleCoreThread.Start(new FilterThreadParameters(cycles, lastFragment, 0, picture.Width, picture.Height, picture));

				threads.Add(singleCoreThread);

				WaitThreads(threads);
			}

			/// <summary>
			/// Thread entry point. An argument that is not a FilterThreadParameters is ignored
			/// without error; otherwise the strip is processed with the requested cycle count.
			/// </summary>
			protected virtual void ThreadRunner(object filterThreadParameters)
			{
				var parameters = filterThreadParameters as FilterThreadParameters;

				if (parameters != null)
					Apply(parameters.Cycles, parameters.StartX, parameters.StartY, parameters.FinishX, parameters.FinishY, parameters.Picture);
			}

			public virtual void Apply(params Picture[] pictures)
			{
				Apply(Cycles, pictures);
			}

			/// <summary>
			/// Threads are used only when the subclass allows them, the global suppression flag is
			/// off and more than one processor is present. Otherwise each picture is processed
			/// whole on the calling thread, one after another.
			/// </summary>
			public virtual void Apply(int cycles, params Picture[] pictures)
			{
				if (MulticoreSupport && !SupressMulticoreSupport)
					foreach (Picture picture in pictures)
					{
						int cores = Environment.ProcessorCount;

						if (cores == 1)
							Apply(cycles, 0, 0, picture.Width, picture.Height, picture);
						else
							RunXCores(picture, cycles);
					}
				else
					foreach (Picture picture in pictures)
						Apply(cycles, 0, 0, picture.Width, picture.Height, picture);
			}

			/// <summary>
			/// Repetition happens here, around the region pass, so a threaded filter repeats within
			/// its own strip. Filters that do not report MultipleCyclesEffect run once whatever
			/// cycles says.
			/// </summary>
			public virtual void Apply(int cycles, int sx, int sy, int fx, int fy, Picture picture)
			{
				if (MultipleCyclesEffect && (cycles > 1))
					for (int i = 0; i < cycles; i++)
						Apply(sx, sy, fx, fy, picture);
				else
					Apply(sx, sy, fx, fy, picture);
			}

			/// <summary>
			/// Subclass hook: processes columns sx to fx-1 and rows sy to fy-1 of
			/// picture.ColorPoints, indexed [x, y].
			/// </summary>
			public abstract void Apply(int sx, int sy, int fx, int fy, Picture picture);
		}

		public class ChannelFilter : PictureFilter
		{
			public ColorChannels Channel { get; set; }

			public ChannelFilter(ColorChannels channel)
			{
				Channel = channel;
			}

			// Copy one channel to others
			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				for (int x = sx; x < fx; x++)
					for (int y = sy; y < fy; y++)
					{
						Color color = picture.ColorPoints[x, y];

						// Any Channel value other than R, G or B falls through to alpha.
						byte channelIntensity = (Channel == ColorChannels.R)
							? color.R
							: (Channel == ColorChannels.G)
							? color.G
							: (Channel == ColorChannels.B)
							? color.B
							: color.A;

						// The chosen intensity becomes all three colour components, giving a grey
						// level.
						picture.ColorPoints[x, y] = Color.FromArgb(channelIntensity, channelIntensity, channelIntensity);
					}
			}
		}

		public class BlurFilter : PictureFilter
		{
			/// <summary>
			/// Each cycle blurs the output of the previous one, so more cycles spread colours
			/// further.
			/// </summary>
			public override bool MultipleCyclesEffect
			{
				get
				{
					return true;
				}
			}

			public override int Cycles { get; set; }

			public BlurFilter()
				: this(1)
			{
			}

			public BlurFilter(int cycles)
			{
				Cycles = cycles;
			}

			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				// A region under two pixels in either direction has no neighbour to average with
				// and is left alone.
				if (((fx - sx) < 2) || ((fy - sy) < 2))
					return;

				// Reads come from this snapshot, so pixels already blurred do not leak into their
				// neighbours' averages within the same pass.
				Color[,] colors = (Color[,])picture.ColorPoints.Clone();
				int x = sx;
				int y = sy;

				// Each corner is averaged over its four-pixel block, but only when the region
				// actually touches that corner of the whole image.
				if ((x == 0) && (y == 0))
				{
					picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x, y], colors[x + 1, y], colors[x, y + 1], colors[x + 1, y + 1]);
				}

				x = fx - 1;

				if ((x == (picture.Width - 1)) && (y == 0))
				{
					picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x, y], colors[x - 1, y], colors[x, y + 1], colors[x - 1, y + 1]);
				}

				y = fy - 1;

				if ((x == (picture.Width - 1)) && (y == (picture.Height - 1)))
				{
					picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x, y], colors[x - 1, y], colors[x, y - 1], colors[x - 1, y - 1]);
				}

				x = sx;

				if ((x == 0) && (y == (picture.Height - 1)))
				{
					picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x, y], colors[x + 1, y], colors[x, y - 1], colors[x + 1, y - 1]);
				}

				int endX = fx - 1;
				int endY = fy - 1;
				y = fy - 1;

				// The top and bottom image edges use a six-pixel mean of the row and its one inner
				// neighbour row. x runs from sx+1 to fx-2, so the corners are not redone.
				if ((sy == 0) || (fy == picture.Height))
					for (x = sx + 1; x < endX; x++)
					{
						if (sy == 0)
						{
							picture.ColorPoints[x, sy] = Color.GetMiddleColor(colors[x, sy], colors[x - 1, sy], colors[x + 1, sy],
								colors[x - 1, sy + 1], colors[x, sy + 1], colors[x + 1, sy + 1]);
						}
						if (fy == picture.Height)
						{
							picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x, y], colors[x - 1, y], colors[x + 1, y],
								colors[x - 1, y - 1], colors[x, y - 1], colors[x + 1, y - 1]);
						}
					}

				x = fx - 1;
				// The left and right image edges mirror the row case, with a six-pixel mean over
				// the column and its inner neighbour column.
				if ((sx == 0) || (fx == picture.Width))
					for (y = sy + 1; y < endY; y++)
					{
						if (sx == 0)
						{
							picture.ColorPoints[sx, y] = Color.GetMiddleColor(colors[sx, y], colors[sx, y - 1], colors[sx, y + 1],
								colors[sx + 1, y - 1], colors[sx + 1, y], colors[sx + 1, y + 1]);
						}
						if (fx == picture.Width)
						{
							picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x, y], colors[x, y - 1], colors[x, y + 1],
								colors[x - 1, y - 1], colors[x - 1, y], colors[x - 1, y + 1]);
						}
					}

				// Shrinks the interior by one at each image border, so x-1, x+1, y-1 and y+1
				// always stay inside the array. On a 4x4 picture the interior becomes x and y in
				// 1..2, each averaged over its 3x3 block.
				sx = (sx == 0) ? 1 : sx;
				sy = (sy == 0) ? 1 : sy;
				fx = (fx == picture.Width) ? fx - 1 : fx;
				fy = (fy == picture.Height) ? fy - 1 : fy;
				for (x = sx; x < fx; x++)
					for (y = sy; y < fy; y++)
						picture.ColorPoints[x, y] = Color.GetMiddleColor(colors[x - 1, y - 1], colors[x, y - 1], colors[x + 1, y - 1],
							colors[x - 1, y], colors[x, y], colors[x + 1, y],
							colors[x - 1, y + 1], colors[x, y + 1], colors[x + 1, y + 1]);
			}
		}

		public class StressFilter : PictureFilter
		{
			public Color BaseColor { get; set; }

			public double NoiseThreshold { get; set; }

			/// <summary>
			/// Side length of the square blocks. It must be positive, or the block loops below
			/// never advance.
			/// </summary>
			public byte CubeSize { get; set; }

			public StressFilter(Color baseColor, double noiseThreshold, byte cubeSize)
			{
				BaseColor = baseColor;
				NoiseThreshold = noiseThreshold;
				CubeSize = cubeSize;
			}

			public StressFilter()
				: this(Color.Transparent, 0.1, 8)
			{
			}

			// Replace cubes with single color. Removes little noises.
			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				// No snapshot is taken here: blocks do not overlap, and each block is read fully
				// before any of it is written.
				Color[,] colors = picture.ColorPoints;

				// Row and column zero are skipped, so the block grid starts at 1 whenever the
				// region touches the top or left edge.
				sx = sx == 0 ? 1 : sx;
				sy = sy == 0 ? 1 : sy;

				for (int x = sx; x < fx; x += CubeSize)
					for (int y = sy; y < fy; y += CubeSize)
					{
						double minBright = double.PositiveInfinity;
						double maxBright = double.NegativeInfinity;
						double middleBright = 0;
						int sum = 0;

						int tox = Math.Min(x + CubeSize, fx);
						int toy = Math.Min(y + CubeSize, fy);
						for (int ix = x; ix < tox; ix++)
							for (int iy = y; iy < toy; iy++)
							{
								double bright = colors[ix, iy].Brightness;
								middleBright += bright;
								sum++;
								if (bright < minBright)
									minBright = bright;
								if (bright > maxBright)
									maxBright = bright;
							}

						// A block of a single pixel cannot be uneven, so it is skipped.
						if (sum <= 1)
							continue;

						// The minimum and maximum become ratios to the block's mean brightness,
						// and the block is replaced when either strays beyond the threshold.
						// Example: threshold 0.1 and brightnesses 0.4 and 0.6 give mean 0.5 and a
						// minimum ratio of 0.8. That is below 0.9, so the whole block is set to
						// BaseColor.
						middleBright /= sum;
						minBright /= middleBright;
						maxBright /= middleBright;

						if ((minBright < (1 - NoiseThreshold)) || (maxBright > (1 + NoiseThreshold)))
							for (int ix = x; ix < tox; ix++)
								for (int iy = y; iy < toy; iy++)
									colors[ix, iy] = BaseColor;
					}
			}
		}

		public class RefillFilter : PictureFilter
		{
			public Color ColorToReplace { get; set; }

			public double ReplaceThreshold { get; set; }

			/// <summary>
			/// Returning false keeps the area search on one region covering the whole picture, so
			/// areas are not cut at strip borders.
			/// </summary>
			public override bool MulticoreSupport
			{
				get
				{
					return false;
				}
			}

			public RefillFilter(Color colorToReplace, double replaceThreshold)
			{
				ColorToReplace = colorToReplace;
				ReplaceThreshold = replaceThreshold;
			}

			public RefillFilter()
				: this(Color.Transparent, 0.1)
			{
			}

			// Apply filter in area
			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				// The snapshot serves only as a visited map. Found pixels are overwritten with
				// tempColor so the fill never queues them twice; the picture itself is untouched
				// until the refill step.
				Color[,] colors = (Color[,])picture.ColorPoints.Clone();

				int colorToReplaceARGB = ColorToReplace.ARGB;
				var areas = new List<List<Point>>();
				var area = new List<Point>();
				var queue = new Queue<Point>();
				// Holds the largest area size. It is a double so that Count / maxCount below
				// divides in floating point rather than truncating to 0 or 1.
				double maxCount = 1;
				var tempColor = new Color(System.Drawing.Color.SteelBlue);

				// Breadth-first flood fill over the eight neighbours, bounded by the region, that
				// gathers each connected run of pixels exactly equal to ColorToReplace into one
				// area.
				for (int x = sx; x < fx; x++)
					for (int y = sy; y < fy; y++)
						if (colors[x, y].ARGB == ColorToReplace.ARGB)
						{
							queue.Enqueue(new Point(x, y));
							colors[x, y] = tempColor;

							while (queue.Count != 0)
							{
								Point point = queue.Dequeue();
								area.Add(point);

								int ix, iy;

								// Get near color points
								ix = point.X - 1;
								iy = point.Y - 1;
								if (iy >= sy)
								{
									if ((ix >= sx) && (colors[ix, iy].ARGB == colorToReplaceARGB))
									{
										colors[ix, iy] = tempColor;
										queue.Enqueue(new Point(ix, iy));
									}

									// The centre column needs no bounds check because point.X is
									// already inside the region.
									ix = point.X;
									if (colors[ix, iy].ARGB == colorToReplaceARGB)
									{
										colors[ix, iy] = tempColor;
										queue.Enqueue(new Point(ix, iy));
									}

									ix = point.X + 1;
									if ((ix < fx) && (colors[ix, iy].ARGB == colorToReplaceARGB))
									{
										colors[ix, iy] = tempColor;
										queue.Enqueue(new Point(ix, iy));
									}
								}

								ix = point.X - 1;
								iy = point.Y;
								if ((ix >= sx) && (colors[ix, iy].ARGB == colorToReplaceARGB))
								{
									colors[ix, iy] = tempColor;
									queue.Enqueue(new Point(ix, iy));
								}

								ix = point.X + 1;
								if ((ix < fx) && (colors[ix, iy].ARGB == colorToReplaceARGB))
								{
									colors[ix, iy] = tempColor;
									queue.Enqueue(new Point(ix, iy));
								}

								ix = point.X - 1;
								iy = point.Y + 1;
								if (iy < fy)
								{
									if ((ix >= sx) && (colors[ix, iy].ARGB == colorToReplaceARGB))
									{
										colors[ix, iy] = tempColor;
										queue.Enqueue(new Point(ix, iy));
									}

									ix = point.X;
									if (colors[ix, iy].ARGB == colorToReplaceARGB)
									{
										colors[ix, iy] = tempColor;
										queue.Enqueue(new Point(ix, iy));
									}

									ix = point.X + 1;
									if ((ix < fx) && (colors[ix, iy].ARGB == colorToReplaceARGB))
									{
										colors[ix, iy] = tempColor;
										queue.Enqueue(new Point(ix, iy));
									}
								}
							}

							if (area.Count > maxCount)
								maxCount = area.Count;

							areas.Add(area);
							area = new List<Point>();
						}

				// With a single area there is nothing to compare against, so nothing changes.
				// Otherwise an area is refilled when its size divided by the largest size is at
				// most ReplaceThreshold. The largest area has ratio 1 and stays unless the
				// threshold is 1 or more. Example: areas of 100 and 5 pixels with threshold 0.1
				// give 0.05, so the 5-pixel area is refilled.
				if (areas.Count > 1)
					foreach (var noiseArea in areas)
						if ((noiseArea.Count / maxCount) <= ReplaceThreshold)
						{
							var nearColors = new List<Color>();

							foreach (Point point in noiseArea)
							{
								int ix, iy;
								// Neighbours are read from the live picture. Points of this area
								// that were already refilled no longer match ColorToReplace, so
								// they count as neighbours for the points that follow.
								colors = picture.ColorPoints;

								// Get near color points
								ix = point.X - 1;
								iy = point.Y - 1;
								if (iy >= sy)
								{
									if ((ix >= sx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
										nearColors.Add(colors[ix, iy]);

									ix = point.X;
									if (colors[ix, iy].ARGB != colorToReplaceARGB)
										nearColors.Add(colors[ix, iy]);

									ix = point.X + 1;
									if ((ix < fx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
										nearColors.Add(colors[ix, iy]);
								}

								ix = point.X - 1;
								iy = point.Y;
								if ((ix >= sx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
									nearColors.Add(colors[ix, iy]);

								ix = point.X + 1;
								if ((ix < fx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
									nearColors.Add(colors[ix, iy]);

								ix = point.X - 1;
								iy = point.Y + 1;
								if (iy < fy)
								{
									if ((ix >= sx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
										nearColors.Add(colors[ix, iy]);

									ix = point.X;
									if (colors[ix, iy].ARGB != colorToReplaceARGB)
										nearColors.Add(colors[ix, iy]);

									ix = point.X + 1;
									if ((ix < fx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
										nearColors.Add(colors[ix, iy]);
								}

								// A point that has no neighbour of another colour at this moment
								// keeps ColorToReplace.
								if (nearColors.Count > 0)
								{
									picture.ColorPoints[point.X, point.Y] = Color.GetMiddleColor(nearColors);
									nearColors.Clear();
								}
							}
						}
			}
		}

		public class NoiseFilter : PictureFilter
		{
			public Color BaseColor { get; set; }

			public double NoiseThreshold { get; set; }

			/// <summary>
			/// Returning false keeps the area search on the whole picture in one thread, so areas
			/// are not split at strip borders.
			/// </summary>
			public override bool MulticoreSupport
			{
				get
				{
					return false;
				}
			}

			public NoiseFilter(Color baseColor, double noiseThreshold)
			{
				BaseColor = baseColor;
				NoiseThreshold = noiseThreshold;
			}

			public NoiseFilter()
				: this(Color.Transparent, 0.1)
			{
			}

			// Find areas of non-base color and clear the small ones
			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				// The snapshot is a visited map: painting a found pixel BaseColor makes it fail
				// the search test, so each pixel is queued at most once.
				Color[,] colors = (Color[,])picture.ColorPoints.Clone();

				var areas = new List<List<Point>>();
				var area = new List<Point>();
				var queue = new Queue<Point>();
				double maxCount = 1;

				// Any pixel that is not exactly BaseColor starts an area. Neighbours join it
				// whatever their own colour, so touching pixels of different colours form one
				// 8-connected area.
				for (int x = sx; x < fx; x++)
					for (int y = sy; y < fy; y++)
						if (colors[x, y].ARGB != BaseColor.ARGB)
						{
							queue.Enqueue(new Point(x, y));
							colors[x, y] = BaseColor;

							while (queue.Count != 0)
							{
								Point point = queue.Dequeue();
								area.Add(point);

								int ix, iy;

								// Get near color points
								ix = point.X - 1;
								iy = point.Y - 1;
								if (iy >= sy)
								{
									if (ix >= sx)
										if (colors[ix, iy].ARGB != BaseColor.ARGB)
										{
											colors[ix, iy] = BaseColor;
											queue.Enqueue(new Point(ix, iy));
										}

									ix = point.X;
									if (colors[ix, iy].ARGB != BaseColor.ARGB)
									{
										colors[ix, iy] = BaseColor;
										queue.Enqueue(new Point(ix, iy));
									}

									ix = point.X + 1;
									if (ix < fx)
										if (colors[ix, iy].ARGB != BaseColor.ARGB)
										{
											colors[ix, iy] = BaseColor;
											queue.Enqueue(new Point(ix, iy));
										}
								}

								ix = point.X - 1;
								iy = point.Y;
								if (ix >= sx)
									if (colors[ix, iy].ARGB != BaseColor.ARGB)
									{
										colors[ix, iy] = BaseColor;
										queue.Enqueue(new Point(ix, iy));
									}

								ix = point.X + 1;
								if (ix < fx)
									if (colors[ix, iy].ARGB != BaseColor.ARGB)
									{
										colors[ix, iy] = BaseColor;
										queue.Enqueue(new Point(ix, iy));
									}

								ix = point.X - 1;
								iy = point.Y + 1;
								if (iy < fy)
								{
									if (ix >= sx)
										if (colors[ix, iy].ARGB != BaseColor.ARGB)
										{
											colors[ix, iy] = BaseColor;
											queue.Enqueue(new Point(ix, iy));
										}

									ix = point.X;
									if (colors[ix, iy].ARGB != BaseColor.ARGB)
									{
										colors[ix, iy] = BaseColor;
										queue.Enqueue(new Point(ix, iy));
									}

									ix = point.X + 1;
									if (ix < fx)
										if (colors[ix, iy].ARGB != BaseColor.ARGB)
										{
											colors[ix, iy] = BaseColor;
											queue.Enqueue(new Point(ix, iy));
										}
								}
							}

							if (area.Count > maxCount)
								maxCount = area.Count;

							areas.Add(area);
							area = new List<Point>();
						}

				// Uses the same ratio rule as the refill filter. Example: with areas of 100 and 8
				// pixels and threshold 0.1, the 8-pixel area (ratio 0.08) is painted BaseColor in
				// the picture and the largest area is kept.
				if (areas.Count > 1)
					foreach (var noiseArea in areas)
						if ((noiseArea.Count / maxCount) <= NoiseThreshold)
							foreach (Point point in noiseArea)
								picture.ColorPoints[point.X, point.Y] = BaseColor;
			}
		}

		public class RoundFillFilter : PictureFilter
		{
			public Color ColorToReplace { get; set; }

			/// <summary>
			/// A pixel is filled only when more than this many of its up to eight neighbours differ
			/// from ColorToReplace, so the default of 4 needs five such neighbours.
			/// </summary>
			public byte Threshold { get; set; }

			public override bool MultipleCyclesEffect
			{
				get
				{
					return true;
				}
			}

			public override int Cycles { get; set; }

			public RoundFillFilter(Color colorToReplace, byte threshold, int cycles)
			{
				ColorToReplace = colorToReplace;
				Threshold = threshold;
				Cycles = cycles;
			}

			public RoundFillFilter()
				: this(Color.Transparent, 4, 1)
			{
			}

			// Apply filter in area
			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				// Works in place with x in the outer loop and y in the inner loop, so a pixel
				// filled earlier in the pass counts as a neighbour for pixels scanned after it.
				// Further cycles let the fill reach pixels that had too few filled neighbours
				// before.
				Color[,] colors = picture.ColorPoints;
				int colorToReplaceARGB = ColorToReplace.ARGB;

				var tempColors = new List<Color>();
				int ix, iy;
				for (int x = sx; x < fx; x++)
					for (int y = sy; y < fy; y++)
						if (colors[x, y].ARGB == colorToReplaceARGB)
						{
							// Get near color points
							ix = x - 1;
							iy = y - 1;
							if (iy >= sy)
							{
								if ((ix >= sx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
									tempColors.Add(colors[ix, iy]);

								ix = x;
								if (colors[ix, iy].ARGB != colorToReplaceARGB)
									tempColors.Add(colors[ix, iy]);

								ix = x + 1;
								if ((ix < fx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
									tempColors.Add(colors[ix, iy]);
							}

							ix = x - 1;
							iy = y;
							if ((ix >= sx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
								tempColors.Add(colors[ix, iy]);

							ix = x + 1;
							if ((ix < fx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
								tempColors.Add(colors[ix, iy]);

							ix = x - 1;
							iy = y + 1;
							if (iy < fy)
							{
								if ((ix >= sx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
									tempColors.Add(colors[ix, iy]);

								ix = x;
								if (colors[ix, iy].ARGB != colorToReplaceARGB)
									tempColors.Add(colors[ix, iy]);

								ix = x + 1;
								if ((ix < fx) && (colors[ix, iy].ARGB != colorToReplaceARGB))
									tempColors.Add(colors[ix, iy]);
							}

							if (tempColors.Count > 0)
							{
								// With too few neighbours, the pixel keeps its colour and is tried
								// again only in a later cycle.
								if (tempColors.Count > Threshold)
									picture.ColorPoints[x, y] = Color.GetMiddleColor(tempColors);

								tempColors.Clear();
							}
						}
			}
		}

		public class ColorRiseFilter : PictureFilter
		{
			public override void Apply(int sx, int sy, int fx, int fy, Picture picture)
			{
				for (int x = sx; x < fx; x++)
					for (int y = sy; y < fy; y++)
					{
						Color color = picture.ColorPoints[x, y];

						// The channel that is strictly greater than both others is pushed to 255,
						// and a tie at the top leaves the pixel as it was. Example: (200, 100,
						// 100) becomes (255, 100, 100), while (200, 200, 50) is unchanged.
						char result =
							((color.R > color.G) && (color.R > color.B))
							? 'R'
							: ((color.G > color.R) && (color.G > color.B))
							? 'G'
							: ((color.B > color.R) && (color.B > color.G))
							? 'B'
							: '-';

						switch (result)
						{
							case 'R':
								picture.ColorPoints[x, y] = Color.FromArgb(255, color.G, color.B);
								break;
							case 'G':
								picture.ColorPoints[x, y] = Color.FromArgb(color.R, 255, color.B);
								break;
							case 'B':
								picture.ColorPoints[x, y] = Color.FromArgb(color.R, color.G, 255);
								break;
						}
					}
			}
		}
	}

	#endregion

	/// <summary>
	/// Holds a background, sprites and post-filters. LastFrame is the composed result of the most
	/// recent Tick that reported a change.
	/// </summary>
	[Serializable]
	public class Scene
	{
		public Picture Background;
		public Picture LastFrame;

		public virtual event StaticData.VoidHandler OnFrameChanged;

		public List<Sprite> Sprites = new List<Sprite>();

		public List<Filtering.PictureFilter> Filters = new List<Filtering.PictureFilter>();

		public Scene()
		{
		}

		public Scene(Picture background)
		{
			// LastFrame starts out as the background until the first Tick that reports a change.
			Background = LastFrame = background;
		}

		public virtual bool Tick()
		{
			bool flag = false;
			// Because sprite.Tick() comes before || flag, every sprite ticks even after another
			// one has already reported a change.
			foreach (Sprite sprite in Sprites)
				flag = sprite.Tick() || flag;
			if (flag)
			{
				// Each frame starts from a clone of the background. Sprites are drawn in list
				// order, then filters are applied in list order, and subscribers are notified only
				// once the frame is complete.
				LastFrame = Background.Clone();
				Sprites.ForEach(sprite => sprite.DrawTo(LastFrame));
				Filters.ForEach(filter => filter.Apply(LastFrame));
				if (OnFrameChanged != null)
					OnFrameChanged();
			}
			return flag;
		}

		/// <summary>
		/// The dimensions come from Background, which the parameterless constructor leaves unset.
		/// </summary>
		public virtual int Width
		{
			get
			{
				return Background.Width;
			}
		}

		public virtual int Height
		{
			get
			{
				return Background.Height;
			}
		}

		public virtual int SpriteCount
		{
			get
			{
				return Sprites.Count;
			}
		}
	}

	public static class StaticData
	{
		/// <summary>
		/// The shared generator is seeded from the current tick count, reduced modulo int.MaxValue
		/// so the cast to int cannot overflow.
		/// </summary>
		public static readonly Random Generator = new Random((int)(DateTime.Now.Ticks % int.MaxValue));

		/// <summary>
		/// Parameterless callback type used by Scene.OnFrameChanged.
		/// </summary>
		public delegate void VoidHandler();
	}
}
