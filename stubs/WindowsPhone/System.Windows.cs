// Stands in for the Windows Phone platform (System.Windows on the phone), a device that doesn't
// exist here. Only the members that the Beldarex library calls, written from those callers.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxResult
    {
        OK
    }

    public static class MessageBox
    {
        /// <summary>
        /// Writes caption and text to standard output and answers OK.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox: {0}: {1}", caption, messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        /// <summary>
        /// The app's root visual; a PhoneApplicationFrame on the phone.
        /// </summary>
        public object RootVisual { get; set; }

        public Application()
        {
            Current = this;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The phone's UI thread: one thread of its own that runs the queued actions in order.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }
    }
}
