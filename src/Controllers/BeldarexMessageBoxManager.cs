/*
 * Shows a platform message box on the UI thread and passes the pressed button to an optional
 * callback. The dispatcher is captured once, when the class is first used. Every call goes through
 * Invoke, which runs the work at once on that thread or queues it there otherwise.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Beldarex.Controllers
{
    /// <summary>
    /// Manager class to show native message box on the appropriate thread.
    /// </summary>
    internal static class BeldarexMessageBoxManager
    {
        private static readonly Dispatcher Dispatcher;

        static BeldarexMessageBoxManager ()
        {
            Dispatcher = Deployment.Current.Dispatcher;
        }

        private static void Invoke (Action action)
        {            
            if (Dispatcher.CheckAccess ())
            {
                action ();
            }
            else
            {
                // Queued asynchronously, so ShowMessage returns before the box appears when it is
                // called off the UI thread.
                Dispatcher.BeginInvoke (action);
            }            
        }

        internal static void ShowMessage (string message, string caption, MessageBoxButton buttons, 
                                        Action<MessageBoxResult> action)
        {
            Invoke (() =>
                {
                    MessageBoxResult result = MessageBox.Show (string.IsNullOrEmpty(message) ? string.Empty : message,
                                     string.IsNullOrEmpty (caption) ? string.Empty : caption, buttons);

                    // MessageBox.Show blocks until the box is dismissed, so the callback runs
                    // afterwards, on the UI thread.
                    if (action != null)
                    {
                        action (result);
                    }
                });            
        }
    }
}
