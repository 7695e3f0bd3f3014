// An example of the taltetix.Imagine library: applies filters to a picture, in order, and saves it as PNG.
// Usage: ImagineExample <input image> <output.png> <Filter> [<Filter> ...]   e.g. ImagineExample photo.jpg out.png Gray Blur
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using taltetix.Imagine;
using taltetix.Imagine.Filtering;

static class ImagineExample
{
	static int Main(string[] args)
	{
		if (args.Length < 3)
		{
			Console.Error.WriteLine("Usage: ImagineExample <input image> <output.png> <Filter> [<Filter> ...]");
			return 2;
		}

		var filters = new List<PictureFilter>();
		foreach (string name in args.Skip(2))
		{
			Type type = new[] { name + "Filter", name }
				.Select(n => typeof(PictureFilter).Assembly.GetType("taltetix.Imagine.Filtering." + n))
				.FirstOrDefault(t => t != null && typeof(PictureFilter).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
			if (type == null)
			{
				Console.Error.WriteLine("No filter named {0} (one of Gray, Inverse, BlackWhite, BlackWhiteBlur, Blur, Stress, Refill, Noise, RoundFill, ColorRise)", name);
				return 1;
			}
			filters.Add((PictureFilter)Activator.CreateInstance(type));
		}

		Picture picture = new Bitmap(args[0]);
		filters.ForEach(filter => filter.Apply(picture));
		picture.ToBitmap().Save(args[1], ImageFormat.Png);
		return 0;
	}
}
