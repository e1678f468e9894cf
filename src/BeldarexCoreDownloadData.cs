/*
 * Downloads raw data from one address as a stream through the retrying base connection. It
 * forwards the completion and progress events to delegates given at construction. Both attempts
 * use the same address, and no query string is added because URLParameters stays null.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Info;

namespace Beldarex
{
    internal class BeldarexCoreDownloadData : BeldarexCoreConnection
    {
        private OpenReadCompletedEventHandler dataNotifyDelegate;
        private DownloadProgressChangedEventHandler progressChangedDelegate;

        internal BeldarexCoreDownloadData(string url, OpenReadCompletedEventHandler dataNotifyDelegate, DownloadProgressChangedEventHandler progressChangedDelegate)
        {
            OriginalURL = url;
            AlternateURL = url;

            this.dataNotifyDelegate = dataNotifyDelegate;
            this.progressChangedDelegate = progressChangedDelegate;        
        }

        protected override void OpenWebClientAsync(Uri uri)
        {
            URLRequest = new WebClient();
            URLRequest.OpenReadCompleted += OnWebClientReadCompleted<OpenReadCompletedEventArgs>;
            URLRequest.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnWebClientProgressChanged);
            URLRequest.OpenReadAsync(uri);
        }

        /// <summary>
        /// Passes on only OpenReadCompletedEventArgs. If the notify delegate is null, the result is
        /// simply dropped.
        /// </summary>
        protected override void OnWebClientReadSucceeded(object sender, AsyncCompletedEventArgs eventArgs)
        {
            OpenReadCompletedEventArgs openReadArgs = eventArgs as OpenReadCompletedEventArgs;

            if (this.dataNotifyDelegate != null && openReadArgs != null)
            {
                this.dataNotifyDelegate(sender, openReadArgs);
            }
        }

        /// <summary>
        /// Failures take the same route as success, so the notify delegate is called in both cases
        /// and must check Cancelled and Error before reading Result.
        /// </summary>
        protected override void OnWebClientReadFailed(object sender, AsyncCompletedEventArgs eventArgs)
        {
            OnWebClientReadSucceeded(sender, eventArgs);
        }

        /// <summary>
        /// The WebClient of each attempt reports through here, so after a retry the delegate gets
        /// the new attempt's progress.
        /// </summary>
        private void OnWebClientProgressChanged(object sender, DownloadProgressChangedEventArgs eventArgs)
        {
            if (this.progressChangedDelegate != null)
            {
                this.progressChangedDelegate(sender, eventArgs);
            }
        }
    }
}
