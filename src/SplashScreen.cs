/*
 * A tool window kept out of the taskbar that shrinks to one pixel at -100,-100 when it loads, so
 * showing it puts nothing visible on screen.
 */
using System.Windows.Forms;

namespace LantaVan
{
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Load += (sender, e) =>
            {
                Left = -100;
                Top = -100;
                Width = 1;
                Height = 1;
            };
            ShowInTaskbar = false;
        }
    }
}
