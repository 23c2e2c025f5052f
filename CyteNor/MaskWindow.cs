using System.Windows;
using System.Windows.Media;

namespace CyteNor
{
    /// <summary>
    /// A borderless, all but transparent window laid over a screen area, so that the area keeps taking the mouse while a drag runs.
    /// </summary>
    public static class MaskWindow
    {
        /// <summary>
        /// Opens the mask over the area and returns it, shown; the caller closes it when the drag ends.
        /// </summary>
        public static Window CreateMaskWindow(double left, double top, double width, double height, bool topmost)
        {
            // Alpha 1 rather than 0 keeps the layered window hit-testable: with
            // AllowsTransparency, fully transparent pixels let the mouse fall through.
            // ShowActivated false keeps focus on the window that started the drag.
            Window maskWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)),
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = left,
                Top = top,
                Width = width,
                Height = height,
                Topmost = topmost
            };
            maskWindow.Show();
            return maskWindow;
        }
    }
}
