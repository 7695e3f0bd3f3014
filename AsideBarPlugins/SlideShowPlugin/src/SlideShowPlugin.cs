/*
 * Shows a randomly chosen image from a folder tree in a PictureBox supplied by the host, and
 * resizes the box to the image's aspect ratio. Initialize wires the mouse and load handlers, draws
 * once, then scans the folder breadth-first into a sorted list that Draw picks from at random.
 * Folder and UpdateInterval are kept as strings through GetProperty and SetProperty. Configure
 * opens one borderless settings form over the paintbox, and closing that form saves a valid folder
 * and reinitializes.
 */
using System;
using System.Windows.Forms;
using System.IO;
using AsideBarPluginsAPI;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

namespace AsideBarPlugins
{
    [AsideBarPluginMarker]
    public class SlideShowPlugin : AsideBarPlugin
    {
        protected static readonly string name;
        protected static readonly string descr;
        protected bool configureInProcess;
        protected GlassForm configForm;
        protected ComboBox tbDirectory;
        protected static Random rnd;

        public override string Name { get { return name; } }

        public override string Description { get { return descr; } }

        public virtual string Folder
        {
            get { return this.GetProperty("Folder", DefaultFolder); }
            set { this.SetProperty("Folder", value); }
        }

        public override ushort UpdateInterval
        {
            // ushort.Parse throws if the stored text is not a number in 0 to 65535; "10" is used
            // when nothing is stored.
            get { return ushort.Parse(GetProperty("UpdateInterval", "10")); }
            set { SetProperty("UpdateInterval", value.ToString()); }
        }

        protected virtual List<string> Files { get; set; }
        protected static string[] Extensions = new string[] { "*.png", "*.jpg", "*.jpeg", "*.bmp" };

        protected static readonly string DefaultFolder;

        static SlideShowPlugin()
        {
            name = "Slide Show";
            descr = Resources.Strings.Description;
            // Ticks modulo int.MaxValue is between 0 and int.MaxValue - 1, so the cast to int
            // cannot overflow.
            rnd = new Random((int)(DateTime.Now.Ticks % int.MaxValue));
            string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // An empty system path falls back to My Pictures. Otherwise the parent of the system
            // folder is used, so C:\Windows\System32 gives C:\Windows\Web\Wallpaper.
            if (systemFolder.Length == 0)
            {
                DefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                return;
            }
            var dinfo = new DirectoryInfo(systemFolder);
            DefaultFolder = Path.Combine(dinfo.Parent.FullName, @"Web\Wallpaper");
        }

        public override void Initialize(PictureBox paintbox, Theme theme, Font font)
        {
            OriginPaintbox = paintbox;
            OriginTheme = theme;
            OriginFont = font;
            paintbox.SizeMode = PictureBoxSizeMode.Zoom;
            paintbox.BackColor = theme.clBorder;
            // Each handler is removed before it is added, so calling Initialize again does not
            // attach it twice.
            paintbox.MouseClick -= paintbox_MouseClick;
            paintbox.MouseClick += paintbox_MouseClick;
            paintbox.LoadCompleted -= paintbox_LoadCompleted;
            paintbox.LoadCompleted += paintbox_LoadCompleted;
            Draw(paintbox, theme, font);
            // Any exception during the scan, such as a missing folder or denied access, is
            // swallowed. Files keeps whatever it had collected, and the sort is skipped.
            try
            {
                Files = new List<string>();
                var folder = this.Folder;
                var directories = new Queue<string>();
                directories.Enqueue(folder);
                while (directories.Count > 0)
                {
                    folder = directories.Dequeue();
                    // GetDirectories returns paths prefixed with folder, so for an absolute folder
                    // they are rooted and Path.Combine returns them unchanged.
                    foreach (var dir in Directory.GetDirectories(folder))
                        directories.Enqueue(Path.Combine(folder, dir));
                    // Each pattern is queried separately and the results are appended, so the list
                    // holds all four image types before sorting.
                    foreach (var ext in Extensions)
                        this.Files.AddRange(Directory.GetFiles(folder, ext));
                }
                this.Files.Sort();
            }
            catch { }
        }

        public override void Draw(PictureBox paintbox, Theme theme, Font font)
        {
            // With no files, both the location and the image are cleared, so no stale picture
            // stays shown.
            if (Files == null || Files.Count == 0)
            {
                paintbox.ImageLocation = null;
                paintbox.Image = null;
                return;
            }
            // Next(Count) yields 0 to Count - 1. For example, with 5 files the index is 0 to 4.
            var file = this.Files[rnd.Next(this.Files.Count)];
            paintbox.ImageLocation = file;

        }

        protected virtual void paintbox_MouseClick(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    try
                    {
                        // A left click opens the current image with the shell's default handler.
                        // Failures, such as an unset location or a missing file association, are
                        // ignored.
                        System.Diagnostics.Process.Start(OriginPaintbox.ImageLocation);
                    }
                    catch { }
                    break;
                case MouseButtons.Middle:
                    // A middle click shows another random image straight away.
                    Redraw();
                    break;
            }
        }

        protected virtual void paintbox_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
                return;
            var img = OriginPaintbox.Image;
            // The width is kept and the height follows the image ratio. For example, a 200-wide
            // box showing an 800x600 image becomes 200 * 0.75 = 150 high.
            OriginPaintbox.Height = (int)(OriginPaintbox.Width * ((double)img.Height / img.Width));
        }

        public override void Configure()
        {
            // Only one settings form exists at a time; another request just focuses it.
            if (this.configureInProcess)
            {
                this.configForm.Focus();
                return;
            }
            var form = new GlassForm(this.OriginTheme ?? Theme.Default);
            this.configureInProcess = true;
            this.configForm = form;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Font = this.OriginFont;
            form.Size = this.OriginPaintbox.Size;
            form.StartPosition = FormStartPosition.Manual;
            // The form is placed over the paintbox by adding the paintbox offset to its parent's
            // position.
            form.Left = this.OriginPaintbox.Parent.Left + this.OriginPaintbox.Left;
            form.Top = this.OriginPaintbox.Parent.Top + this.OriginPaintbox.Top;
            form.TopMost = true;
            Button btnClose = new Button();
            btnClose.Click += this.configForm_Close;
            btnClose.Dock = DockStyle.Bottom;
            btnClose.Text = Resources.Strings.Close;
            form.Controls.Add(btnClose);
            // Controls docked Top that are added later sit above earlier ones. The form therefore
            // reads, top to bottom: interval label, interval list, folder label, folder box, with
            // the close button at the bottom.
            this.tbDirectory = new ComboBox();
            tbDirectory.AutoCompleteMode = AutoCompleteMode.Suggest;
            tbDirectory.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
            tbDirectory.Dock = DockStyle.Top;
            tbDirectory.Text = this.Folder;
            form.Controls.Add(tbDirectory);
            Label lblPath = new Label();
            lblPath.Dock = DockStyle.Top;
            lblPath.Text = Resources.Strings.FolderC;
            form.Controls.Add(lblPath);
            var ddlTime = new ComboBox();
            ddlTime.Dock = DockStyle.Top;
            ddlTime.DropDownStyle = ComboBoxStyle.DropDownList;
            // The choices run from 1 to 7200, written as multiples of 60 and 60 * 60, and all fit
            // in ushort.
            ddlTime.Items.Add((ushort)1);
            ddlTime.Items.Add((ushort)2);
            ddlTime.Items.Add((ushort)3);
            ddlTime.Items.Add((ushort)4);
            ddlTime.Items.Add((ushort)5);
            ddlTime.Items.Add((ushort)10);
            ddlTime.Items.Add((ushort)20);
            ddlTime.Items.Add((ushort)30);
            ddlTime.Items.Add((ushort)60);
            ddlTime.Items.Add((ushort)(2 * 60));
            ddlTime.Items.Add((ushort)(3 * 60));
            ddlTime.Items.Add((ushort)(4 * 60));
            ddlTime.Items.Add((ushort)(5 * 60));
            ddlTime.Items.Add((ushort)(10 * 60));
            ddlTime.Items.Add((ushort)(20 * 60));
            ddlTime.Items.Add((ushort)(30 * 60));
            ddlTime.Items.Add((ushort)(1 * 60 * 60));
            ddlTime.Items.Add((ushort)(2 * 60 * 60));
            // If the stored interval is not one of the choices, nothing is selected.
            for (int i = 0; i < ddlTime.Items.Count; i++)
            {
                if ((ushort)ddlTime.Items[i] == this.UpdateInterval)
                {
                    ddlTime.SelectedIndex = i;
                    break;
                }
            }
            // The handler is attached after the initial selection, so setting SelectedIndex does
            // not trigger it.
            ddlTime.SelectedIndexChanged += ddlTime_SelectedIndexChanged;
            form.Controls.Add(ddlTime);
            var lblTime = new Label();
            lblTime.BackColor = Color.Transparent;
            lblTime.Dock = DockStyle.Top;
            lblTime.Text = Resources.Strings.SetUpdateIntervalC;
            form.Controls.Add(lblTime);
            // When the docked controls overlap the close button, the form grows to the sum of the
            // control heights plus a margin of 28 with glass enabled, or 8 without.
            if (this.tbDirectory.Bottom > btnClose.Top)
                form.Height = lblTime.Height + ddlTime.Height + lblPath.Height + this.tbDirectory.Height + btnClose.Height + (this.configForm.IsGlassEnabled ? 28 : 8);
            form.Show();
        }

        protected override void configForm_Close(object sender, EventArgs e)
        {
            // The text is trimmed. It is saved and the plugin rescanned only if the directory
            // exists; otherwise the edit is discarded.
            this.tbDirectory.Text = this.tbDirectory.Text.Trim();
            if (Directory.Exists(this.tbDirectory.Text))
            {
                this.Folder = this.tbDirectory.Text;
                this.Reintialize();
            }
            // The form is closed, disposed and cleared, and the flag is reset, so the next
            // Configure builds a fresh form.
            this.configForm.Close();
            this.configForm.Dispose();
            this.configForm = null;
            this.configureInProcess = false;
        }

    }
}
