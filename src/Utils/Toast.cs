/*
 * Show passes the work to the UI dispatcher and returns at once. ShowOnUiThread builds a
 * borderless window, places it and starts a timer that closes it after Duration. Each call makes
 * its own window and timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// A short message shown for a few seconds at the bottom of the main window without taking
    /// the focus. Callable from any thread.
    /// </summary>
    public static class Toast
    {
        private static readonly TimeSpan Duration = TimeSpan.FromSeconds(3);

        public static void Show(string message)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowOnUiThread(message)));
        }

        private static void ShowOnUiThread(string message)
        {
            Window owner = Application.Current.MainWindow;
            TextBlock text = new TextBlock
            {
                Text = message,
                Foreground = Brushes.White,
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 480
            };
            Window toast = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x33, 0x33, 0x33)),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(16, 10, 16, 10),
                    Child = text
                }
            };
            // A window can own another only once it has been shown, so the visibility check comes
            // first; without a visible owner the toast is centred on the screen.
            if (owner != null && owner.IsVisible)
            {
                toast.Owner = owner;
                // Positioned on Loaded because the size from SizeToContent is known only then.
                toast.Loaded += (s, e) =>
                {
                    // Left and Top keep the restored position while the window is maximized, so
                    // the screen origin is used instead. An owner at Left 100 and 1000 wide, with
                    // a toast 300 wide, puts the toast at Left 450; Top leaves 60 px between the
                    // toast and the owner's bottom edge.
                    Point origin = owner.WindowState == WindowState.Maximized ? new Point(0, 0) : new Point(owner.Left, owner.Top);
                    toast.Left = origin.X + (owner.ActualWidth - toast.ActualWidth) / 2;
                    toast.Top = origin.Y + owner.ActualHeight - toast.ActualHeight - 60;
                };
            }
            else
            {
                toast.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            DispatcherTimer timer = new DispatcherTimer { Interval = Duration };
            timer.Tick += (s, e) =>
            {
                // Stopped first so that the tick runs only once.
                timer.Stop();
                toast.Close();
            };
            toast.Show();
            timer.Start();
        }
    }
}
