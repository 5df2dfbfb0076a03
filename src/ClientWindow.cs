/*
 * Hosts one CefWebBrowser that fills the form, and keeps the window title in step with the page
 * title. The public constructors wrap an existing browser, create a new one for a start URL, or
 * create a popup sized from CefPopupFeatures. All of them chain to the private constructor, which
 * registers the window with MainWindow.instance when that exists. The start URL is the key under
 * which StateManager restores geometry on load and saves it on closing, unless stateful has been
 * cleared.
 */
using LantaVan.Browser;
using System;
using System.Windows.Forms;
using Xilium.CefGlue.WindowsForms;

namespace LantaVan
{
    public class ClientWindow : Form
    {
        public CefWebBrowser webView;
        private string startUrl;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Cleared by TryResize, so a size set by the page is not overwritten by restored state and
        /// is not saved back on close.
        /// </summary>
        protected bool stateful = true;

        private ClientWindow()
        {
            InitializeComponent();

            Load += new EventHandler(this.OnLoad);
            FormClosing += new FormClosingEventHandler(this.OnFormClosing);


            if (MainWindow.instance != null)
            {
                MainWindow.instance.Register(this);
            }
        }

        public ClientWindow(CefWebBrowser webView) : this()
        {
            this.Initialize(webView);
            Text = webView.Title;
        }

        public ClientWindow(String startUrl, bool top) : this()
        {
            // The Native bridge gets this window, so calls coming from the page can act on it.
            this.Initialize(new CefWebBrowser(new Native(this), startUrl, top));
        }

        public ClientWindow(String startUrl, Xilium.CefGlue.CefPopupFeatures popupFeatures) : this(startUrl, false)
        {
            StartPosition = FormStartPosition.Manual;
            Location = new System.Drawing.Point(popupFeatures.X ?? Location.X, popupFeatures.Y ?? Location.Y);
            // Any coordinate or dimension that the popup request leaves null keeps the form's
            // current value. For example, Width 400 with no Height gives 400 by the designer
            // height of 762.
            ClientSize = new System.Drawing.Size(popupFeatures.Width ?? ClientSize.Width, popupFeatures.Height ?? ClientSize.Height);
        }

        internal void Initialize(CefWebBrowser webView)
        {
            this.webView = webView;
            this.startUrl = webView.StartUrl;

            // browser initialization
            webView.Dock = DockStyle.Fill;

            // events mapping
            webView.TitleChanged += (sender, args) =>
            {
                Text = args.Title;
            };

            // forms initialization
            Controls.Add(webView);
        }

        public void TryResize(String width, String height)
        {
            this.stateful = false;
            try
            {
                // A width or height that is not a valid integer throws and the resize is silently
                // skipped, but stateful stays false either way.
                ClientSize = new System.Drawing.Size(int.Parse(width), int.Parse(height));
            } catch (Exception) {
            }
        }

        public void Center()
        {
            CenterToScreen();
        }

        protected void OnLoad(object sender, System.EventArgs e)
        {
            if (this.stateful)
            {
                StateManager.Restore(this, this.startUrl);
            }
        }

        private void OnFormClosing(object sender, System.EventArgs e)
        {
            if (this.stateful)
            {
                StateManager.Save(this, this.startUrl);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientWindow));
            this.SuspendLayout();
            // 
            // ClientWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 762);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("velrito")));
            this.Name = "ClientWindow";
            this.Text = "velrito core Client";
            this.ResumeLayout(false);

        }

    }

}
