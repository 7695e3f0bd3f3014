/*
 * Downloads an RSS feed, picks one random item and draws its title into the sidebar picture box; a
 * left click then opens that item's link in the browser. Initialize stores the paint box, theme
 * and font and sizes the box, Draw only starts an asynchronous download, and the completion
 * handler renders a new bitmap and records Link for the click handler. Configure opens a floating
 * form over the paint box to edit the URL and interval, and closing it normalizes and saves the
 * URL and redraws.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AsideBarPluginsAPI;
using System.Net;
using System.Drawing;

namespace AsideBarPlugins
{
    [AsideBarPluginMarker]
    public class RssNewsPlugin : AsideBarPlugin
    {
        #region Static fields

        protected static readonly string name = "RSS Tips";
        protected static readonly string descr = Resources.Strings.Description;

        /// <summary>
        /// Ticks are reduced modulo int.MaxValue so the cast to int cannot overflow; one generator
        /// is shared by every instance.
        /// </summary>
        protected static Random rnd = new Random((int)(DateTime.Now.Ticks % int.MaxValue));

        #endregion Static fields

        #region Fields

        /// <summary>
        /// Set while the settings form is open and cleared in configForm_Close, so a second
        /// Configure call focuses the form instead of building another.
        /// </summary>
        protected bool configureInProcess;
        protected GlassForm configForm;
        protected System.Net.WebClient net = new WebClient();

        protected TextBox tbUrl;

        #endregion Fields

        #region Properties

        #region Public properties

        public override string Name { get { return name; } }
        public override string Description { get { return descr; } }
        /// <summary>
        /// Both accessors clamp to at least 60, so choosing 10 in the settings list stores and
        /// reports 60.
        /// </summary>
        public override UInt16 UpdateInterval { get { return Math.Max(base.UpdateInterval, (ushort)60); } set { base.UpdateInterval = Math.Max(value, (ushort)60); } }

        private const string DefaultUrl = @"http://www.onliner.by/rss/news.rss";
        public virtual string Url
        {
            get
            {
                return GetProperty("Url", DefaultUrl);
            }
            set
            {
                SetProperty("Url", value);
            }
        }

        #endregion Public properties

        #region Protected properties

        /// <summary>
        /// Null until the first successful parse, so clicks before then fail TryCreate and do
        /// nothing.
        /// </summary>
        protected virtual string Link { get; set; }

        #endregion Protected properties

        #endregion Properties

        #region Constructors

        public RssNewsPlugin()
        {
            // Subscribed once here; Draw only starts downloads, and every result arrives through
            // this handler.
            net.DownloadStringCompleted += new DownloadStringCompletedEventHandler(net_DownloadStringCompleted);
        }

        #endregion Constructors

        #region Methods

        #region Public methods

        public override void Initialize(PictureBox paintbox, Theme theme, Font font)
        {
            OriginPaintbox = paintbox;
            OriginTheme = theme;
            OriginFont = font;

            // The old bitmap is released before the box is resized.
            if (paintbox.Image != null)
            {
                paintbox.Image.Dispose();
                paintbox.Image = null;
            }

            // Five text lines with 2 px padding above and below each, e.g. font height 13 gives
            // (13+4)*5 = 85.
            paintbox.Height = (font.Height + 2 + 2) * 5;

            // Removing first keeps repeated Initialize calls from attaching the handler twice.
            paintbox.MouseClick -= new MouseEventHandler(paintbox_Click);
            paintbox.MouseClick += new MouseEventHandler(paintbox_Click);
        }

        public override void Draw(PictureBox paintbox, Theme theme, Font font)
        {
            Uri uri;
            // WebClient allows one request at a time, so a Draw during a running download is
            // skipped; an invalid URL leaves the old image in place.
            if (!net.IsBusy && Uri.TryCreate(Url, UriKind.Absolute, out uri))
                net.DownloadStringAsync(uri, this);
        }

        #endregion Public methods

        #region Protected methods

        protected virtual void net_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var image = new Bitmap(OriginPaintbox.Width, OriginPaintbox.Height);
            var gr = Graphics.FromImage(image);
            var brBackground = new SolidBrush(OriginTheme.clBorder);
            var brText = new SolidBrush(OriginTheme.clText);

            gr.FillRectangle(brBackground, 0, 0, image.Width, image.Height);

            // Items are found by plain string search; a failed download (reading Result throws) or
            // a missing tag makes Substring or indexing throw, and the catch draws the error text
            // instead.
            try
            {
				var result = e.Result;
				// Keeps the text from the first <item> to just before the last </item>, e.g.
				// "<item>A</item><item>B</item></rss>" becomes "<item>A</item><item>B", which
				// splits into "<item>A" and "<item>B".
				result = result.Substring(result.IndexOf("<item>"));
				result = result.Substring(0, result.LastIndexOf("</item>"));

				var entries = result.Split(new []{ "</item>" }, StringSplitOptions.RemoveEmptyEntries);
				// If no entries remain, Next(0) returns 0 and the index throws, which lands in the
				// catch.
				var entry = entries[rnd.Next(entries.Length)];


				// The title is drawn raw, without XML entity decoding.
				var title = entry.Substring(entry.IndexOf("<title>") + "<title>".Length);
				title = title.Substring(0, title.IndexOf("</title>"));

				var link = entry.Substring(entry.IndexOf("<link>") + "<link>".Length);
				link = link.Substring(0, link.IndexOf("</link>"));

				gr.DrawString(title, OriginFont, brText, new RectangleF(0, 0, image.Width, image.Height));
                // Set only on success, so after an error a click still opens the previously shown
                // item.
                Link = link;
            }
            catch
            {
                gr.DrawString(Resources.Strings.Error, OriginFont, brText, new RectangleF(0, 0, image.Width, image.Height));
            }
            finally
            {
                brText.Dispose();
                brBackground.Dispose();
                gr.Dispose();

                // Runs on both paths, so either the title or the error image replaces the old one.
                if (OriginPaintbox.Image != null)
                    OriginPaintbox.Image.Dispose();
                OriginPaintbox.Image = image;
            }
        }

        protected virtual void paintbox_Click(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            Uri linkUri;
            // Only absolute http or https links are launched; anything else is ignored.
            if (!Uri.TryCreate(Link, UriKind.Absolute, out linkUri) || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            try
            {
                // Launch failures are swallowed so a click cannot crash the host.
                System.Diagnostics.Process.Start(linkUri.AbsoluteUri);
            }
            catch
            {
            }
        }

        public override void Configure()
        {
            if (configureInProcess)
            {
                configForm.Focus();
                return;
            }

            var cf = new GlassForm(OriginTheme ?? Theme.Default);
            configureInProcess = true;
            configForm = cf;

            cf.FormBorderStyle = FormBorderStyle.None;
            cf.Font = OriginFont;
            cf.Size = OriginPaintbox.Size;
            cf.StartPosition = FormStartPosition.Manual;
            // Adds the parent's position to the box's offset inside it to place the form over the
            // box.
            cf.Left = OriginPaintbox.Parent.Left + OriginPaintbox.Left;
            cf.Top = OriginPaintbox.Parent.Top + OriginPaintbox.Top;
            cf.TopMost = true;

            var btnClose = new Button();
            btnClose.Click += new EventHandler(configForm_Close);
            btnClose.Dock = DockStyle.Bottom;
            btnClose.Text = Resources.Strings.Close;
            // Controls added later and docked Top sit above earlier ones, so the form reads label,
            // interval list, URL label, URL box, with Close at the bottom.
            cf.Controls.Add(btnClose);

            tbUrl = new TextBox();
            tbUrl.Dock = DockStyle.Top;
            tbUrl.Text = Url;
            cf.Controls.Add(tbUrl);

            var lbUrl = new Label();
            lbUrl.Dock = DockStyle.Top;
            lbUrl.Text = Resources.Strings.UrlC;
            cf.Controls.Add(lbUrl);

            var ddlTime = new ComboBox();
            ddlTime.Dock = DockStyle.Top;
            ddlTime.DropDownStyle = ComboBoxStyle.DropDownList;
            ddlTime.Items.Add((UInt16)1);
            ddlTime.Items.Add((UInt16)2);
            ddlTime.Items.Add((UInt16)3);
            ddlTime.Items.Add((UInt16)4);
            ddlTime.Items.Add((UInt16)5);
            ddlTime.Items.Add((UInt16)10);
            ddlTime.Items.Add((UInt16)20);
            ddlTime.Items.Add((UInt16)30);
            ddlTime.Items.Add((UInt16)60);
            ddlTime.Items.Add((UInt16)120);
            ddlTime.Items.Add((UInt16)180);
            ddlTime.Items.Add((UInt16)240);
            ddlTime.Items.Add((UInt16)300);
            ddlTime.Items.Add((UInt16)600);
            ddlTime.Items.Add((UInt16)1200);
            ddlTime.Items.Add((UInt16)1800);
            ddlTime.Items.Add((UInt16)3600);
            ddlTime.Items.Add((UInt16)7200);

            for (int i = 0; i < ddlTime.Items.Count; i++)
            {
                // UpdateInterval is never below 60, so only entries from 60 up can match; with no
                // match nothing is selected.
                if ((UInt16)ddlTime.Items[i] == UpdateInterval)
                {
                    ddlTime.SelectedIndex = i;
                    break;
                }
            }

            // Attached after the preselection so setting SelectedIndex does not fire it.
            ddlTime.SelectedIndexChanged += new EventHandler(ddlTime_SelectedIndexChanged);
            cf.Controls.Add(ddlTime);

            var lblTime = new Label();
            lblTime.BackColor = Color.Transparent;
            lblTime.Dock = DockStyle.Top;
            lblTime.Text = Resources.Strings.SetUpdateIntervalC;
            cf.Controls.Add(lblTime);

            // When the docked controls overlap Close, the form grows to their summed heights plus
            // a margin, 28 px with glass and 8 px without.
            if (tbUrl.Bottom > btnClose.Top)
            {
                cf.Height = lblTime.Height + ddlTime.Height + lbUrl.Height + tbUrl.Height + btnClose.Height + (cf.IsGlassEnabled ? 28 : 8);
            }

            // Non-modal: Configure returns at once and the form lives until configForm_Close.
            cf.Show();
        }

        protected override void configForm_Close(object sender, EventArgs e)
        {
            tbUrl.Text = tbUrl.Text.Trim();
            tbUrl.Text = tbUrl.Text.Trim(new []{ '/', ':' });

            var url = string.IsNullOrEmpty(tbUrl.Text) ? DefaultUrl : tbUrl.Text;

            // The scheme check is case-sensitive, and ftp is kept here although clicks only open
            // http and https links.
            if (!(url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("ftp://")))
            {
                url = "http://" + url;
            }

            Url = url;

            // Starts a download with the new URL at once instead of waiting for the next interval.
            Redraw();

            configForm.Close();
            configForm.Dispose();
            configForm = null;
            // Cleared last, so the next Configure call builds a fresh form.
            configureInProcess = false;
        }

        #endregion Protected methods
        #endregion Methods
    }
}
