using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// Runs a worker on a background thread while WaitWindowGUI shows a message.
    /// </summary>
    public class WaitWindowService
    {
        private Action<object> _worker;
        private Action<object> _rollBack;
        private WaitWindowEventArgs _args;
        private WaitWindowGUI _gui;
        private Thread _thread;

        /// <summary>
        /// The control that hosts the window; null gives the window's own centred form.
        /// </summary>
        public Control Parent { get; set; }

        /// <summary>
        /// Milliseconds the window stays up at least.
        /// </summary>
        public int LeastShowTime { get; set; }

        /// <summary>
        /// Shows the window with the message, runs worker(e) once it is shown and returns when the
        /// window has closed.
        /// </summary>
        public void Show(Action<object> worker, string message, bool canClose, WaitWindowEventArgs e, Action<object> rollBack)
        {
            _worker = worker;
            _args = e;
            _rollBack = rollBack;
            using (_gui = new WaitWindowGUI(this, canClose))
            {
                _gui.SetMessage(message);
                if (Parent == null)
                {
                    _gui.ShowDialog();
                    return;
                }
                // A child window has no modal loop: its messages are handled here until Complete
                // or the close picture closes it.
                _gui.Show();
                while (!_gui.IsDisposed)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Called by the window once shown: runs the worker, waits out the rest of LeastShowTime,
        /// then completes the window.
        /// </summary>
        public void Start()
        {
            _thread = new Thread(() =>
            {
                Stopwatch sw = Stopwatch.StartNew();
                _worker(_args);
                int rest = LeastShowTime - (int)sw.ElapsedMilliseconds;
                if (rest > 0) Thread.Sleep(rest);
                _gui.Complete();
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Stops the worker.
        /// </summary>
        public void End()
        {
            if (_thread != null && _thread.IsAlive) _thread.Abort();
        }

        public void RollBack()
        {
            if (_rollBack != null) _rollBack(_args);
        }
    }

    public class WaitWindowEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments for a worker that the given service runs.
        /// </summary>
        public WaitWindowEventArgs(WaitWindowService waitWindowService, List<object> arguments)
        {
            Arguments = arguments;
        }

        public List<object> Arguments { get; private set; }

        /// <summary>
        /// Set by the worker.
        /// </summary>
        public object Result { get; set; }
    }
}
