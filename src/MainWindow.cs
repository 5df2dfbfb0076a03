using System.Windows.Forms;

namespace LantaVan
{
    public class MainWindow : ClientWindow
    {
        public static MainWindow instance;

        public MainWindow(string url) : base(url, true)
        {
            instance = this;
            stateful = false;

            // never shown, so the handles are made here: Native calls into this window, and the
            // browser is created with the control's handle
            CreateHandle();
            System.IntPtr handle = webView.Handle;
        }

        public void Register(ClientWindow window)
        {
            window.FormClosing += (sender, e) =>
            {
                // the client module keeps running: a window that shows it is hidden, not closed
                if (e.CloseReason == CloseReason.UserClosing && window.webView == webView)
                {
                    e.Cancel = true;
                    window.Hide();
                }
            };
        }
    }
}
