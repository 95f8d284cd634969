/*
 * Shows a wait window with a message while a WaitWindowService does its work. Loading the window
 * starts the service, and closing it with a false DialogResult rolls the service back. The service
 * reports progress through SetMessage and finishes through Complete; both move onto the window's
 * dispatcher thread when called from another thread. Complete sets DialogResult to true, which
 * stops the rollback when the window closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// WaitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WaitWindow : Window
    {
        /// <summary>
        /// Service driven by this window: started on Loaded, rolled back on an unsuccessful close,
        /// and read in Complete.
        /// </summary>
        private WaitWindowService _waitWindowService;
        private bool _canClose;

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr window, int index, int value);

        public string Text
        {
            get
            {
                return this.tbMessage.Text;
            }
            set
            {
                this.tbMessage.Text = value;
            }
        }

        public WaitWindow()
        {
            this.InitializeComponent();
        }

        public WaitWindow(WaitWindowService waitWindowService,bool canClose)
            : this()
        {
            this.ShowInTaskbar = false;
            this._waitWindowService = waitWindowService;
            this._canClose = canClose;
            this.Loaded += new RoutedEventHandler(WaitWindow_Loaded);
            this.Closed += new EventHandler(WaitWindow_Closed);
        }

        private void WaitWindow_Closed(object sender, EventArgs e)
        {
            // For a window opened with ShowDialog, DialogResult stays false unless Complete set it
            // to true, so any other way of closing triggers the rollback.
            if (this.DialogResult == false)
            {
                this._waitWindowService.RollBack();
            }
        }

        private void WaitWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            // Start runs only after the window has loaded, so the window is on screen before the
            // work begins.
            this._waitWindowService.Start();
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Wait;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        internal void SetMessage(string message)
        {
            // Worker threads may call this; their calls are re-invoked synchronously on the
            // dispatcher, so the caller waits until the text is updated.
            if (this.Dispatcher.CheckAccess())
            {
                this.tbMessage.Text = message;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(SetMessage), message);
            }
        }

        internal bool CanClose
        {
            get;
            set;
        }

        internal void Complete()
        {
            if (this.Dispatcher.CheckAccess())
            {
                // WPF allows this only on a window opened with ShowDialog; setting it to true also
                // keeps the Closed handler from rolling back.
                this.DialogResult = true;

                if (_waitWindowService.Parent!=null)
                {
                    this.Close();
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(Complete));
            }
        }
    }
}
