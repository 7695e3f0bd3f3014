// Stand-in for the plugin API that the AsideBar host ships to its plugins (the host can't be had):
// only the members that the plugins use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AsideBarPluginsAPI
{
	[AttributeUsage(AttributeTargets.Class)]
	public class AsideBarPluginMarkerAttribute : Attribute
	{
	}

	public class Theme
	{
		public taltetix.Imagine.Color clBorder, clText, clBack, clGradientClock, clGradientClock0, clGradientClock1,
			clClockHA, clClockMA, clClockSA, clGradient1, clDefaultHdd, clGradientMemory, clGradientDisk;

		public static readonly Theme Default = new Theme
		{
			clBorder = Color.FromArgb(45, 48, 56),
			clText = Color.WhiteSmoke,
			clBack = Color.FromArgb(24, 26, 30),
			clGradientClock = Color.FromArgb(150, 156, 170),
			clGradientClock0 = Color.FromArgb(20, 22, 26),
			clGradientClock1 = Color.FromArgb(235, 238, 245),
			clClockHA = Color.MidnightBlue,
			clClockMA = Color.SteelBlue,
			clClockSA = Color.OrangeRed,
			clGradient1 = Color.FromArgb(90, 96, 110),
			clDefaultHdd = Color.LimeGreen,
			clGradientMemory = Color.Gold,
			clGradientDisk = Color.DeepSkyBlue,
		};
	}

	public class GlassForm : Form
	{
		public GlassForm(Theme theme)
		{
			BackColor = theme.clBorder;
			ForeColor = theme.clText;
		}

		public bool IsGlassEnabled { get { return false; } }
	}

	public abstract class AsideBarPlugin
	{
		private Dictionary<string, string> settings;

		public abstract string Name { get; }
		public abstract string Description { get; }

		public virtual ushort UpdateInterval
		{
			get { return ushort.Parse(GetProperty("UpdateInterval", "1")); }
			set { SetProperty("UpdateInterval", value.ToString()); }
		}

		public virtual bool Active
		{
			get { return bool.Parse(GetProperty(Name + "_Active", bool.TrueString)); }
			set { SetProperty(Name + "_Active", value.ToString()); }
		}

		public virtual Image CurrentImage { get { return OriginPaintbox.Image; } }

		protected PictureBox OriginPaintbox { get; set; }
		protected Theme OriginTheme { get; set; }
		protected Font OriginFont { get; set; }

		public abstract void Draw(PictureBox paintbox, Theme theme, Font font);

		public virtual void Initialize(PictureBox paintbox, Theme theme, Font font)
		{
			OriginPaintbox = paintbox;
			OriginTheme = theme;
			OriginFont = font;
		}

		public virtual void Configure()
		{
		}

		public void Reintialize()
		{
			Initialize(OriginPaintbox, OriginTheme, OriginFont);
		}

		public void Redraw()
		{
			Draw(OriginPaintbox, OriginTheme, OriginFont);
		}

		public void UpdateGlassCache()
		{
			OriginPaintbox.Invalidate();
		}

		// The plugin's own settings, one file per plugin type under the user's application data
		private string SettingsFile
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"AsideBar", GetType().FullName + ".xml");
			}
		}

		private Dictionary<string, string> Settings
		{
			get
			{
				if (settings == null)
					settings = File.Exists(SettingsFile)
						? XElement.Load(SettingsFile).Elements().ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
						: new Dictionary<string, string>();
				return settings;
			}
		}

		public string GetProperty(string name, string defaultValue)
		{
			string value;
			return Settings.TryGetValue(name, out value) ? value : defaultValue;
		}

		public void SetProperty(string name, string value)
		{
			Settings[name] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
			new XElement("settings", Settings.Select(p => new XElement("setting", new XAttribute("name", p.Key), p.Value)))
				.Save(SettingsFile);
		}

		protected virtual void ddlTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateInterval = (ushort)((ComboBox)sender).SelectedItem;
		}

		protected virtual void configForm_Close(object sender, EventArgs e)
		{
			((Control)sender).FindForm().Close();
		}
	}
}
