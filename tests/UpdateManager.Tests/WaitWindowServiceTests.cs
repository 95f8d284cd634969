/*
 * Drives WaitWindowService.Show with no Parent, so it blocks in ShowDialog, and checks the worker
 * thread, LeastShowTime and the close picture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TORREBEX.WPF.UpdateManager;
using Xunit;

namespace UpdateManager.Tests
{
    public class WaitWindowServiceTests
    {
        [Fact]
        public void ShowRunsTheWorkerOnAnotherThreadForAtLeastLeastShowTime()
        {
            WaitWindowService service = new WaitWindowService();
            service.LeastShowTime = 800;
            WaitWindowEventArgs args = new WaitWindowEventArgs(service, new List<object> { 2, 3 });
            int callerThread = Thread.CurrentThread.ManagedThreadId;
            int workerThread = callerThread;
            bool workerEnded = false;

            Stopwatch sw = Stopwatch.StartNew();
            service.Show(arg =>
            {
                WaitWindowEventArgs e = (WaitWindowEventArgs)arg;
                workerThread = Thread.CurrentThread.ManagedThreadId;
                e.Result = (int)e.Arguments[0] * (int)e.Arguments[1];
                workerEnded = true;
            }, "copying", false, args, null);

            // Show returns only once the window is completed, which Start does after the worker
            // and the rest of LeastShowTime, so 800 ms must have passed.
            Assert.True(sw.ElapsedMilliseconds >= 800);
            Assert.True(workerEnded);
            Assert.NotEqual(callerThread, workerThread);
            Assert.Equal(6, (int)args.Result);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClosePictureInsideTheWindowStopsTheWorkerAndRollsBackOnlyWhenItCanClose(bool canClose)
        {
            WaitWindowService service = new WaitWindowService();
            WaitWindowEventArgs args = new WaitWindowEventArgs(service, new List<object>());
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent clicked = new ManualResetEvent(false);
            bool pictureInsideWindow = false;
            Thread worker = null;
            bool workerEnded = false;
            object rolledBack = null;

            // A third thread waits for the worker to start, finds the open window by name and
            // clicks hsPicClose on the window's own thread through Invoke.
            Thread clicker = new Thread(() =>
            {
                started.WaitOne();
                Form gui = Application.OpenForms.Cast<Form>().First(f => f.Name == "WaitWindowGUI");
                Control close = gui.Controls.Find("hsPicClose", true).Single();
                // OnClick is protected on Control, so reflection raises it as a mouse click would.
                MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
                gui.Invoke(new Action(() =>
                {
                    pictureInsideWindow = gui.RectangleToScreen(gui.ClientRectangle)
                        .Contains(close.RectangleToScreen(close.ClientRectangle));
                    onClick.Invoke(close, new object[] { EventArgs.Empty });
                }));
                clicked.Set();
            });
            clicker.Start();

            service.Show(arg =>
            {
                worker = Thread.CurrentThread;
                started.Set();
                // The worker holds until the click is done, then sleeps 300 ms so that a stop on
                // close comes before workerEnded is set.
                clicked.WaitOne();
                Thread.Sleep(300);
                workerEnded = true;
            }, "copying", canClose, args, arg => rolledBack = arg);

            Assert.True(worker.Join(2000));
            Assert.True(pictureInsideWindow);
            // With canClose the worker is expected to be stopped and RollBack given args; without
            // it the worker finishes and rollBack is never called.
            Assert.Equal(!canClose, workerEnded);
            Assert.Same(canClose ? args : null, rolledBack);
        }
    }
}
