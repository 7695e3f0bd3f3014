// Stand-in for the AsideBar host, which can't be had: it loads the plugin assemblies in its folder
// (or the paths given as arguments) and runs their plugins in one bar window, as the host does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AsideBarPluginsAPI;

namespace AsideBar
{
	static class Program
	{
		// the paintbox of each plugin that has been started
		static readonly Dictionary<AsideBarPlugin, PictureBox> paintboxes = new Dictionary<AsideBarPlugin, PictureBox>();

		[STAThread]
		static void Main(string[] args)
		{
			// at the screen's top left, so that the plugins' settings forms open over their paintboxes
			var form = new Form { Text = "AsideBar", ClientSize = new Size(200 + SystemInformation.VerticalScrollBarWidth, 700), StartPosition = FormStartPosition.Manual };
			var bar = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = Theme.Default.clBack };
			form.Controls.Add(bar);
			var tips = new ToolTip();
			var files = args.Length > 0 ? args : Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll");

			foreach (var file in files.OrderBy(f => Path.GetFileName(f)))
				foreach (var plugin in Create(file))
				{
					var header = new Label { Text = plugin.Name, Width = 200, Margin = Padding.Empty, BackColor = Theme.Default.clBorder, ForeColor = Theme.Default.clText };
					var paintbox = new PictureBox { Width = 200, Margin = Padding.Empty, Visible = false, BackColor = Color.Transparent };
					var active = new ToolStripMenuItem("Active") { CheckOnClick = true, Checked = plugin.Active };
					tips.SetToolTip(header, plugin.Description);
					header.Click += (s, e) => plugin.Configure();
					header.ContextMenuStrip = new ContextMenuStrip();
					header.ContextMenuStrip.Items.Add(active);
					active.CheckedChanged += (s, e) =>
					{
						plugin.Active = active.Checked;
						paintbox.Visible = active.Checked;
						if (active.Checked && !paintboxes.ContainsKey(plugin))
							Start(plugin, paintbox, bar.Font);
					};
					bar.Controls.Add(header);
					bar.Controls.Add(paintbox);
					if (plugin.Active)
						form.Load += (s, e) => Start(plugin, paintbox, bar.Font);
				}

			int seconds = 0;
			var timer = new Timer { Interval = 1000, Enabled = true };
			timer.Tick += (s, e) =>
			{
				seconds++;
				foreach (var pair in paintboxes.Where(p => p.Key.Active && seconds % Math.Max(1, (int)p.Key.UpdateInterval) == 0).ToList())
					Run(() => pair.Key.Draw(pair.Value, Theme.Default, bar.Font));
			};
			Application.AddMessageFilter(new WheelUnderPointer());
			Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception);
			Application.Run(form);
		}

		static AsideBarPlugin[] Create(string file)
		{
			try
			{
				return Assembly.LoadFrom(file).GetTypes()
					.Where(t => t.IsPublic && !t.IsAbstract && typeof(AsideBarPlugin).IsAssignableFrom(t)
						&& t.IsDefined(typeof(AsideBarPluginMarkerAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
					.Select(t => (AsideBarPlugin)Activator.CreateInstance(t)).ToArray();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("{0}: {1}", Path.GetFileName(file), e.GetBaseException().Message);
				return new AsideBarPlugin[0];
			}
		}

		static void Start(AsideBarPlugin plugin, PictureBox paintbox, Font font)
		{
			paintboxes[plugin] = paintbox;
			paintbox.Visible = true;
			Run(() => plugin.Initialize(paintbox, Theme.Default, font));
			Run(() => plugin.Draw(paintbox, Theme.Default, font));
		}

		static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.GetBaseException());
			}
		}
	}

	// Windows sends the mouse wheel to the control under the pointer and then, until a handler marks it handled, to its parents, as the plugins expect;
	// Mono sends it to the form
	class WheelUnderPointer : IMessageFilter
	{
		static readonly MethodInfo OnMouseWheel = typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance);

		public bool PreFilterMessage(ref Message m)
		{
			const int WM_MOUSEWHEEL = 0x020A;
			Control target = m.Msg == WM_MOUSEWHEEL ? Control.FromHandle(m.HWnd)?.TopLevelControl : null, child = target;
			if (target == null)
				return false;
			while ((child = child.GetChildAtPoint(child.PointToClient(Cursor.Position))) != null)
				target = child;
			var position = target.PointToClient(Cursor.Position);
			var e = new HandledMouseEventArgs(MouseButtons.None, 0, position.X, position.Y, (short)((long)m.WParam >> 16));
			for (; target != null && !e.Handled; target = target.Parent)
				OnMouseWheel.Invoke(target, new object[] { e });
			return true;
		}
	}
}
