/*
 * Shows the processes using the most physical memory as a stack of rows drawn into a PictureBox
 * bitmap, with an optional priority dot and an optional virtual memory figure, and offers a small
 * settings form. Settings load lazily from the plugin's stored properties on first read and are
 * written back on every change. Draw calls Initialize first to resize the box and replace its
 * bitmap, then samples, sorts and draws the processes. The settings form's handlers update a
 * setting and then call Reintialize and Redraw, so each change shows at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using taltetix.Imagine;
using AsideBarPluginsAPI;
using AsideBarPlugins.Resources;

namespace AsideBarPlugins
{
	[AsideBarPluginMarker]
	public class MostActiveProcessListPlugin : AsideBarPlugin
	{
		/// <summary>
		/// Bytes per megabyte, used for the figures: 52428800 bytes / MBSize prints as "50.0 MB".
		/// </summary>
		private static readonly double MBSize = 1024 * 1024;
		/// <summary>
		/// Gradient brushes shared by all instances and keyed by a number built in
		/// GetPriorityBrush.
		/// </summary>
		private static SortedList<long, Brush> BrushCache = new SortedList<long, Brush>();
		protected static readonly string name = "MAPL";
		protected static readonly string descr = Strings.Description;

		/// <summary>
		/// True while a settings form is open, so Configure focuses that form rather than opening a
		/// second one.
		/// </summary>
		private bool configureInProcess;

		private GlassForm configForm;

		/// <summary>
		/// Null until first read; the matching property then loads the stored value once and caches
		/// it here.
		/// </summary>
		private bool? active = null;

		private byte? count = null;

		private bool? showVMSize = null;

		private bool? showPriority = null;

		public override string Name
		{
			get { return name; }
		}

		public override string Description
		{
			get { return descr; }
		}

		public override bool Active
		{
			get
			{
				if (!active.HasValue)
				{
					// Falls back to "True" when nothing is stored, so the plugin starts active.
					active = Boolean.Parse(GetProperty(Name + "_Active", Boolean.TrueString));
				}

				return active.Value;
			}

			set
			{
				active = value;
				SetProperty(Name + "_Active", value.ToString());
			}
		}

		private byte Count
		{
			get
			{
				if (!count.HasValue)
				{
					// Defaults to 3 rows; Byte.Parse throws if the stored text is not a number
					// from 0 to 255.
					count = Byte.Parse(GetProperty("MostActiveProcessListPlugin_Count", "3"));
				}

				return count.Value;
			}
			set
			{
				count = value;
				SetProperty("MostActiveProcessListPlugin_Count", value.ToString());
			}
		}

		private bool ShowVMSize
		{
			get
			{
				if (!showVMSize.HasValue)
				{
					showVMSize = Boolean.Parse(GetProperty("MostActiveProcessListPlugin_ShowVMSize", Boolean.FalseString));
				}

				return showVMSize.Value;
			}
			set
			{
				showVMSize = value;
				SetProperty("MostActiveProcessListPlugin_ShowVMSize", value.ToString());
			}
		}

		private bool ShowPriority
		{
			get
			{
				if (!showPriority.HasValue)
				{
					showPriority = Boolean.Parse(GetProperty("MostActiveProcessListPlugin_ShowPriority", Boolean.TrueString));
				}

				return showPriority.Value;
			}
			set
			{
				showPriority = value;
				SetProperty("MostActiveProcessListPlugin_ShowPriority", value.ToString());
			}
		}

		public override void Initialize(PictureBox paintbox, Theme theme, Font font)
		{
			OriginPaintbox = paintbox;
			OriginTheme = theme;
			OriginFont = font;

			if (paintbox.Image != null)
			{
				paintbox.Image.Dispose();
			}

			// Each row is one text line plus 2 pixels, or two lines plus 2 in virtual memory mode;
			// with font height 13 and Count 3 that gives 45 or 84 pixels.
			paintbox.Height = ShowVMSize ? (font.Height * 2 + 2) * Count : (font.Height + 2) * Count;
			paintbox.Image = new Bitmap(paintbox.Width, paintbox.Height);
		}

		public override void Draw(PictureBox paintbox, Theme theme, Font font)
		{
			// Runs on every draw so the bitmap always matches the current Count and ShowVMSize.
			Initialize(paintbox, theme, font);

			// Rows are filled with the border colour, so a gradient colour equal to it would make
			// the figures invisible; the back colour is used in that case.
			var memoryColor = theme.clGradientMemory.ARGB == theme.clBorder.ARGB ? theme.clBack : theme.clGradientMemory;
			var diskColor = theme.clGradientDisk.ARGB == theme.clBorder.ARGB ? theme.clBack : theme.clGradientDisk;

			var img = paintbox.Image;
			var gx = Graphics.FromImage(img);
			gx.FillRectangle(Brushes.Transparent, paintbox.Bounds);

			var borderBrush = new SolidBrush(theme.clBorder);
			var textBrush = new SolidBrush(theme.clText);
			var memBrush = new SolidBrush(memoryColor);
			var diskBrush = new SolidBrush(diskColor);

			var processes = new List<Process>(System.Diagnostics.Process.GetProcesses());
			// Compares p2 to p1 so the largest working set comes first.
			processes.Sort(delegate(Process p1, Process p2) { return p2.WorkingSet64.CompareTo(p1.WorkingSet64); });

			// Guards against there being fewer processes than the requested row count.
			var toTake = Math.Min(Count, processes.Count);

			int top = 1;
			for (int i = 0; i < toTake; i++)
			{
				var process = processes[i];

				gx.FillRectangle(borderBrush, 1, top, img.Width - 2, ShowVMSize ? font.Height * 2 : font.Height);

				if (ShowPriority)
				{
					// A 10-pixel dot at x=2, centred on the first text line: with font height 13,
					// (13-10)/2-1 is 0, so it sits at top.
					var rect = new Rectangle(2, top + (font.Height - 10) / 2 - 1, 10, 10);

					gx.SmoothingMode = SmoothingMode.AntiAlias;
					// Reading PriorityClass can throw for processes that have exited or cannot be
					// queried; such rows are drawn without a dot.
					try
					{
						gx.FillEllipse(GetPriorityBrush(theme, process.PriorityClass, rect), rect);
					}
					catch (Win32Exception)
					{
					}
					catch (InvalidOperationException)
					{
					}
					gx.SmoothingMode = SmoothingMode.Default;
				}

				gx.DrawString(process.ProcessName,
					font,
					textBrush,
					ShowVMSize ? (img.Width - gx.MeasureString(process.ProcessName, font).Width) / 2 : ShowPriority ? 14 : 2,
					top);

				var toDraw = String.Format("{0:0.0} MB", process.WorkingSet64 / MBSize);
				int width;

				var size = gx.MeasureString(toDraw, font);
				width = (int)size.Width;

				if (ShowVMSize)
				{
					// Moves to the second line, where working set goes on the left and virtual
					// memory size on the right.
					top += font.Height;

					gx.DrawString(toDraw, font, memBrush, 2, top);

					toDraw = String.Format("{0:0.0} MB", process.VirtualMemorySize64 / MBSize);
					width = (int)gx.MeasureString(toDraw, font).Width;

					gx.DrawString(toDraw, font, diskBrush, img.Width - width - 2, top);
				}
				else
				{
					// Single-line mode right-aligns the working set figure 2 pixels from the edge.
					gx.DrawString(toDraw, font, memBrush, img.Width - width - 2, top);
				}

				// Steps past the row plus a 2-pixel gap, matching the height worked out in
				// Initialize.
				top += font.Height + 2;
			}

			processes.ForEach(delegate(Process p) {
				// Releases the handle held by every sampled Process, including ones that were not
				// drawn.
				p.Close();
			});

			diskBrush.Dispose();
			memBrush.Dispose();
			textBrush.Dispose();
			borderBrush.Dispose();
			gx.Dispose();

			// Sets the drawn bitmap on the PictureBox again after drawing into it.
			paintbox.Image = paintbox.Image;
		}

		public override void Configure()
		{
			if (configureInProcess)
			{
				configForm.Focus();
				return;
			}

			// Uses the default theme when Initialize has not yet stored one.
			var frm = new GlassForm(OriginTheme ?? Theme.Default);
			configureInProcess = true;
			configForm = frm;

			frm.FormBorderStyle = FormBorderStyle.None;
			frm.Font = OriginFont;
			frm.Size = OriginPaintbox.Size;
			frm.StartPosition = FormStartPosition.Manual;
			// Places the form over the plugin's PictureBox, in the coordinates of the box's
			// parent.
			frm.Left = OriginPaintbox.Parent.Left + OriginPaintbox.Left;
			frm.Top = OriginPaintbox.Parent.Top + OriginPaintbox.Top;
			frm.TopMost = true;

			// Buttons
			var btnClose = new Button();
			btnClose.Click += configForm_Close;
			btnClose.Dock = DockStyle.Bottom;
			btnClose.Text = Strings.Close;
			frm.Controls.Add(btnClose);

			// CheckBoxes
			var cbShowVM = new CheckBox();
			cbShowVM.Dock = DockStyle.Top;
			cbShowVM.Text = Strings.ShowVirtualMemory;
			cbShowVM.Checked = ShowVMSize;
			cbShowVM.CheckedChanged += cbShowVM_CheckedChanged;
			frm.Controls.Add(cbShowVM);

			var cbShowPriority = new CheckBox();
			cbShowPriority.Dock = DockStyle.Top;
			cbShowPriority.Text = Strings.ShowPriority;
			cbShowPriority.Checked = ShowPriority;
			cbShowPriority.CheckedChanged += cbShowPriority_CheckedChanged;
			frm.Controls.Add(cbShowPriority);

			var ddlCount = new ComboBox();
			ddlCount.Dock = DockStyle.Top;
			ddlCount.DropDownStyle = ComboBoxStyle.DropDownList;

			ddlCount.Items.Add((byte)3);
			ddlCount.Items.Add((byte)5);
			ddlCount.Items.Add((byte)8);
			ddlCount.Items.Add((byte)10);

			// If the stored Count is not one of these four values, no item is selected.
			for (int i = 0; i < ddlCount.Items.Count; i++)
			{
				if ((byte)ddlCount.Items[i] == Count)
				{
					ddlCount.SelectedIndex = i;
					break;
				}
			}

			ddlCount.SelectedIndexChanged += ddlCount_SelectedIndexChanged;
			frm.Controls.Add(ddlCount);

			var lblCount = new Label();
			lblCount.Dock = DockStyle.Top;
			lblCount.Text = Strings.SetProcessCountC;

			frm.Controls.Add(lblCount);

			// ComboBox
			var ddlTime = new ComboBox();
			ddlTime.Dock = DockStyle.Top;
			ddlTime.DropDownStyle = ComboBoxStyle.DropDownList;

			ddlTime.Items.Add((ushort)1);
			ddlTime.Items.Add((ushort)2);
			ddlTime.Items.Add((ushort)3);
			ddlTime.Items.Add((ushort)4);
			ddlTime.Items.Add((ushort)5);
			ddlTime.Items.Add((ushort)10);
			ddlTime.Items.Add((ushort)20);
			ddlTime.Items.Add((ushort)30);
			ddlTime.Items.Add((ushort)60);
			ddlTime.Items.Add((ushort)120);
			ddlTime.Items.Add((ushort)180);
			ddlTime.Items.Add((ushort)240);
			ddlTime.Items.Add((ushort)300);
			ddlTime.Items.Add((ushort)600);
			ddlTime.Items.Add((ushort)1200);
			ddlTime.Items.Add((ushort)1800);
			ddlTime.Items.Add((ushort)3600);
			ddlTime.Items.Add((ushort)7200);

			for (int i = 0; i < ddlTime.Items.Count; i++)
			{
				if ((ushort)ddlTime.Items[i] == UpdateInterval)
				{
					ddlTime.SelectedIndex = i;
					break;
				}
			}

			ddlTime.SelectedIndexChanged += ddlTime_SelectedIndexChanged;
			frm.Controls.Add(ddlTime);

			// Label
			var label = new Label();
			label.BackColor = System.Drawing.Color.Transparent;
			label.Dock = DockStyle.Top;
			label.Text = Strings.SetUpdateIntervalC;
			frm.Controls.Add(label);

			// When the docked controls overlap the Close button, the form grows to hold all of
			// them plus a margin of 28 pixels with glass or 8 without.
			if (cbShowVM.Bottom > btnClose.Top)
				frm.Height = label.Height + ddlTime.Height + lblCount.Height + ddlCount.Height + cbShowVM.Height + cbShowPriority.Height + btnClose.Height + (frm.IsGlassEnabled ? 28 : 8);

			frm.Show();
		}

		private Brush GetPriorityBrush(Theme theme, ProcessPriorityClass priority, Rectangle bounds)
		{
			// Normal priority, and any class not listed below, keeps this blue.
			taltetix.Imagine.Color col = System.Drawing.Color.DodgerBlue;

			switch (priority)
			{
				case ProcessPriorityClass.Idle:
					col = System.Drawing.Color.LightGreen;
					break;
				case ProcessPriorityClass.BelowNormal:
					col = System.Drawing.Color.Lime;
					break;
				case ProcessPriorityClass.AboveNormal:
					col = System.Drawing.Color.Orange;
					break;
				case ProcessPriorityClass.High:
					col = System.Drawing.Color.OrangeRed;
					break;
				case ProcessPriorityClass.RealTime:
					col = System.Drawing.Color.Red;
					break;
			}

			// Cache key from colour and dot position; Draw always passes x=2, so rows at different
			// heights get separate brushes whose gradient matches their own rectangle.
			long val = (long)col.ARGB * bounds.X * bounds.Y;

			if (BrushCache.ContainsKey(val)) return BrushCache[val];

			// The gradient runs from the theme's first gradient colour to the priority colour,
			// across the dot's bounds.
			Brush brush = new LinearGradientBrush(bounds, theme.clGradient1, col, LinearGradientMode.ForwardDiagonal);
			BrushCache.Add(val, brush);
			return brush;
		}

		protected override void ddlTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			var ddlTime = sender as ComboBox;

			if (ddlTime == null)
			{
				return;
			}

			// Only stores the interval; this handler does not redraw.
			UpdateInterval = (ushort)ddlTime.SelectedItem;
		}

		private void ddlCount_SelectedIndexChanged(object sender, EventArgs e)
		{
			var ddlCount = sender as ComboBox;

			if (ddlCount == null)
			{
				return;
			}

			// The list holds only byte values, so the cast matches the items added in Configure.
			Count = (byte)ddlCount.SelectedItem;

			Reintialize();
			Redraw();
		}

		private void cbShowPriority_CheckedChanged(object sender, EventArgs e)
		{
			var cbShowPriority = sender as CheckBox;

			if (cbShowPriority == null)
			{
				return;
			}

			ShowPriority = cbShowPriority.Checked;

			Reintialize();
			Redraw();
		}
		private void cbShowVM_CheckedChanged(object sender, EventArgs e)
		{
			var cbShowVM = sender as CheckBox;

			if (cbShowVM == null)
			{
				return;
			}

			ShowVMSize = cbShowVM.Checked;

			Reintialize();
			Redraw();
		}

		protected override void configForm_Close(object sender, EventArgs e)
		{
			// Clearing the flag and field lets the next Configure call build a new form.
			configForm.Close();
			configForm.Dispose();
			configForm = null;
			configureInProcess = false;
		}
	}
}
