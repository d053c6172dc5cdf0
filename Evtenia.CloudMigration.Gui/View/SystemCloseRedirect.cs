namespace Evtenia.CloudMigration.Gui.View
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// Hands the title-bar close (and Alt+F4) of a window to a view model command instead of
    /// closing the window, so the command decides how the window ends. Close() called from code
    /// is not affected, which lets the command close the window itself without closing twice.
    /// </summary>
    internal static class SystemCloseRedirect
    {
        private const int WmSysCommand = 0x0112;
        private const int ScClose = 0xF060;

        /// <summary>
        /// Routes the system close of the window to the command the function returns when the
        /// close is requested.
        /// </summary>
        internal static void Attach(Window window, Func<ICommand> command)
        {
            window.SourceInitialized += (sender, e) =>
            {
                var source = PresentationSource.FromVisual(window) as HwndSource;
                source?.AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // The low four bits of the SC_ value are used by the system, so they are masked.
                    if (msg == WmSysCommand && (wParam.ToInt64() & 0xFFF0) == ScClose)
                    {
                        handled = true;
                        command()?.Execute(null);
                    }

                    return IntPtr.Zero;
                });
            };
        }
    }
}
