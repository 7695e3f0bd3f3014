/*
 * Shows an editable, square notes area inside the bar's picture box and keeps its text and font in
 * plugin properties. Initialize builds the rich text box once and fills it from the stored text
 * and font. Each edit is written back through the TextChanged handler, and a right click opens a
 * font dialog whose choice is stored as a name and a size. Draw paints nothing because the child
 * control draws itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AsideBarPluginsAPI;
using AsideBarPlugins.Resources;

namespace AsideBarPlugins
{
	/// <summary>
	/// An Aside Bar plugin for keeping notes.
	/// </summary>
	[AsideBarPluginMarker]
	public class NotesPlugin : AsideBarPlugin
	{
		protected static readonly string name = "Notes";
		protected static readonly string descr = Strings.Description;

		public override string Name { get { return name; } }

		public override string Description { get { return descr; } }

		/// <summary>
		/// The setter discards any value, so this always reads UInt16.MaxValue.
		/// </summary>
		public override ushort UpdateInterval { get { return UInt16.MaxValue; } set {} }

		public virtual string Text
		{
			get { return GetProperty("Text", String.Empty); }
			set { SetProperty("Text", value); }
		}

		public virtual string FontName
		{
			get { return GetProperty("FontName", "Segoe Script"); }
			set { SetProperty("FontName", value); }
		}

		public virtual float FontSize
		{
			// The value is parsed and written with the current culture's number format, so the
			// stored string reads back on the same machine.
			get { return Single.Parse(GetProperty("FontSize", "14")); }
			set { SetProperty("FontSize", value.ToString()); }
		}

		protected virtual RichTextBox Textbox
		{
			get;
			set;
		}

		public override void Initialize(PictureBox paintbox, Theme theme, Font font)
		{
			paintbox.Height = paintbox.Width;
			base.Initialize(paintbox, theme, font);

			// Repeat calls still square the picture box and rerun the base setup, but they reuse
			// the existing box and keep its original colors.
			if (Textbox != null)
				return;

			Textbox = new RichTextBox();
			Textbox.Dock = DockStyle.Fill;
			Textbox.BorderStyle = BorderStyle.None;
			Textbox.Multiline = true;
			Textbox.BackColor = theme.clBack;
			Textbox.ForeColor = theme.clText;
			Textbox.Text = Text;
			Textbox.TextChanged += Textbox_TextChanged;
			Textbox.MouseDown += Textbox_MouseDown;

			// Some fonts reject the regular style, so this tries italic next and then uses the
			// bar's own font if both constructors throw.
			try
			{
				Textbox.Font = new Font(FontName, FontSize);
			}
			catch
			{
				try
				{
					Textbox.Font = new Font(FontName, FontSize, FontStyle.Italic);
				}
				catch
				{
					Textbox.Font = font;
				}
			}

			paintbox.Controls.Add(Textbox);
		}

		public override void Draw(PictureBox paintbox, Theme theme, Font font)
		{
		}

		protected virtual void Textbox_TextChanged(object sender, EventArgs e)
		{
			Text = Textbox.Text;
		}

		protected virtual void Textbox_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				FontDialog dialog = new FontDialog();
				dialog.Font = Textbox.Font;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					Textbox.Font = dialog.Font;
					FontName = dialog.Font.FontFamily.Name;
					FontSize = dialog.Font.Size;
				}
			}
		}
	}
}
