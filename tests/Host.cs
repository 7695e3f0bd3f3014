/*
 * Host's static constructor runs once, on first use, and sets everything up together: a uniquely
 * named temporary folder, XDG_CONFIG_HOME pointed inside it, and a loopback HTTP server on a
 * background thread that is registered as the default web proxy, so plugin downloads are answered
 * from the Web dictionary. Tests fill Web through Serve, create plugins with Start, pump the
 * message loop with WaitFor, read private members with Get, and inspect images with Count and
 * Same. All tests share this static state, and the assembly attribute runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AsideBarPluginsAPI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AsideBar.Tests
{
	// What the host gives a plugin: a paintbox inside the bar, the default theme, a font; settings in a temporary
	// folder; and the web, as the test's own server on 127.0.0.1, reached as the plugins' proxy.
	static class Host
	{
		public static readonly Font Font = new Font(FontFamily.GenericSansSerif, 9);
		/// <summary>
		/// The GUID in N format, 32 hex digits without dashes, keeps each run's folder apart from
		/// any other.
		/// </summary>
		public static readonly string Temp = Path.Combine(Path.GetTempPath(), "asidebar-tests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Keyed by the URL's absolute path without its query, as the server computes it; every
		/// access locks the dictionary because the server thread reads it while tests write to it.
		/// </summary>
		public static readonly Dictionary<string, byte[]> Web = new Dictionary<string, byte[]>();
		/// <summary>
		/// Port 0 lets the system choose a free port, and Url reads the chosen one back.
		/// </summary>
		static readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

		static Host()
		{
			Directory.CreateDirectory(Temp);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "config"));
			// The listener must be started before the proxy is built, because its endpoint reports
			// the real port only once bound; before that, Url would give port 0.
			server.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			// A request sent through a proxy carries the whole URL in its request line, so
			// whatever host a plugin names reaches this server.
			WebRequest.DefaultWebProxy = new WebProxy(Url);
		}

		public static string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port; } }

		// Answers GET with Web[path], whatever the host, or 404
		static void Serve()
		{
			// Connections are served one after another, and the using closes each one after its
			// single response.
			while (true)
				using (var client = server.AcceptTcpClient())
				{
					var stream = client.GetStream();
					var reader = new StreamReader(stream);
					string path = new Uri(new Uri("http://any"), reader.ReadLine().Split(' ')[1]).AbsolutePath;
					// Headers are skipped up to the blank line, and any request body is never
					// read.
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					byte[] body;
					bool found;
					lock (Web)
						found = Web.TryGetValue(path, out body);
					// An unknown path gets an empty body with its 404.
					body = body ?? new byte[0];
					// Content-Length together with Connection: close tells the client where the
					// body ends.
					var head = Encoding.ASCII.GetBytes((found ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found")
						+ "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
		}

		public static void Serve(string path, string text)
		{
			// Text is served as UTF-8 bytes.
			Serve(path, Encoding.UTF8.GetBytes(text));
		}

		public static void Serve(string path, byte[] body)
		{
			lock (Web)
				Web[path] = body;
		}

		public static byte[] Png(Bitmap bitmap)
		{
			var stream = new MemoryStream();
			bitmap.Save(stream, ImageFormat.Png);
			return stream.ToArray();
		}

		public static PictureBox Paintbox()
		{
			// As in the bar, the paintbox gets a parent 200 pixels wide.
			var bar = new Panel { Width = 200, Height = 600 };
			var paintbox = new PictureBox { Width = 200 };
			bar.Controls.Add(paintbox);
			return paintbox;
		}

		public static T Start<T>(PictureBox paintbox = null) where T : AsideBarPlugin, new()
		{
			// Only Initialize is called here; each test calls Draw itself when it needs a picture.
			var plugin = new T();
			plugin.Initialize(paintbox ?? Paintbox(), Theme.Default, Font);
			return plugin;
		}

		// Runs the message loop until the condition holds, as the host's loop does for downloads
		public static void WaitFor(Func<bool> condition)
		{
			// Every 10 ms, DoEvents delivers the window messages that carry asynchronous
			// completions such as finished downloads, for at most 20 seconds; the check after the
			// loop makes a timeout fail the test.
			for (var end = DateTime.Now.AddSeconds(20); !condition() && DateTime.Now < end; Thread.Sleep(10))
				Application.DoEvents();
			Assert.True(condition(), "timed out");
		}

		public static T Get<T>(object target, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			// A field of that name wins over a property. Private members declared on a base class
			// are not found, and a name that matches neither makes GetProperty return null, so the
			// call throws.
			var field = target.GetType().GetField(name, flags);
			return (T)(field != null ? field.GetValue(target) : target.GetType().GetProperty(name, flags).GetValue(target, null));
		}

		public static int Count(Image image, Color color)
		{
			// Counts the pixels whose ARGB matches the colour exactly, alpha included; the image
			// must be a Bitmap.
			var bitmap = (Bitmap)image;
			int count = 0;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
					if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
						count++;
			return count;
		}

		public static bool Same(Image a, Image b)
		{
			// Two images count as the same when their PNG encodings are equal byte for byte.
			return Convert.ToBase64String(Png((Bitmap)a)) == Convert.ToBase64String(Png((Bitmap)b));
		}
	}
}
