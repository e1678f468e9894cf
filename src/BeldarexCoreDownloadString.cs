/*
 * Downloads a string from the ad service, or from a given address, and parses it as XML. The
 * outcome is reported through one typed callback carrying a BeldarexEventArgs<T>, the XML root and
 * the caller's tag data. The base connection supplies the timeout and the single retry. This class
 * only creates the WebClient for DownloadStringAsync and shapes the result. A response that fails
 * validation is still delivered, with error fields set and the raw text wrapped in a "result"
 * element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Phone.Info;

namespace Beldarex
{
    internal class BeldarexCoreDownloadString<T> : BeldarexCoreConnection where T : new()
    {
        /// <summary>
        /// root is the parsed response, the wrapped raw text, or null. tagData is whatever the
        /// constructor received.
        /// </summary>
        internal delegate void DownloadBeldarexStringCompletedEventHandler(object sender, BeldarexEventArgs<T> eventArgs, XElement root, object tagData);

        private DownloadBeldarexStringCompletedEventHandler notifyDelegate;

        internal BeldarexCoreDownloadString(Dictionary<string, string> urlParams, string urlSeed, DownloadBeldarexStringCompletedEventHandler notifyDelegate, object tagData)
        {
            URLParameters = urlParams;
            // The first try goes to ws and the retry to ws1, both with the same seed and
            // parameters. BELDAREX_SERVICE_URL, when set, is the base of both tries instead.
            string serviceURL = Environment.GetEnvironmentVariable("BELDAREX_SERVICE_URL");
            OriginalURL = string.Format("{0}{1}", serviceURL ?? "https://ws.adservice.example/", urlSeed);
            AlternateURL = string.Format("{0}{1}", serviceURL ?? "https://ws1.adservice.example/", urlSeed);

            this.notifyDelegate = notifyDelegate;
            TagData = tagData;
        }

        /// <summary>
        /// Both attempts use url unchanged. URLParameters stays null, so no query string is
        /// appended.
        /// </summary>
        internal BeldarexCoreDownloadString(string url, DownloadBeldarexStringCompletedEventHandler notifyDelegate, object tagData)
        {
            OriginalURL = url;
            AlternateURL = url;

            this.notifyDelegate = notifyDelegate;
            TagData = tagData;
        }

        protected override void OpenWebClientAsync(Uri uri)
        {            
            URLRequest = new WebClient();
            URLRequest.DownloadStringCompleted += OnWebClientReadCompleted<DownloadStringCompletedEventArgs>;
            URLRequest.DownloadStringAsync(uri);
        }

        /// <summary>
        /// The event args are created here and their Model is not filled; the handler gets root to
        /// read the response from. A body of "&lt;BeldarexAd/&gt;" passes validation, and root is
        /// that element. A body of "&lt;Other/&gt;" fails, so the error fields are set and root
        /// becomes a new "result" element whose text is the raw body.
        /// </summary>
        protected override void OnWebClientReadSucceeded(object sender, AsyncCompletedEventArgs eventArgs)
        {
            DownloadStringCompletedEventArgs downloadStringArgs = eventArgs as DownloadStringCompletedEventArgs;

            if (this.notifyDelegate != null && downloadStringArgs != null)
            {
                BeldarexEventArgs<T> beldarexEventArgs = new BeldarexEventArgs<T>();
                XElement root = BeldarexCoreConnection.ParseReturnObjectAsXElement(downloadStringArgs);

                BeldarexResponseError? responseError = BeldarexCoreConnection.ValidateResponseReturnedObject(root);

                if (responseError.HasValue)
                {
                    // Whatever kind ValidateResponseReturnedObject returned, the handler sees
                    // ErrorType RequestTimeOut.
                    SetEventArgsError(beldarexEventArgs);

                    // This method runs only for a download that was neither cancelled nor failed,
                    // so Result can be read. Without a body, root stays null.
                    if (downloadStringArgs.Result != null)
                    {
                        root = new XElement("result", downloadStringArgs.Result);
                    }
                }

                this.notifyDelegate(sender, beldarexEventArgs, root, this.TagData);
            }
        }

        /// <summary>
        /// Reached only after both attempts have failed. The handler gets the error fields and a
        /// null root.
        /// </summary>
        protected override void OnWebClientReadFailed(object sender, AsyncCompletedEventArgs eventArgs)
        {
            if (this.notifyDelegate != null)
            {
                BeldarexEventArgs<T> beldarexEventArgs = new BeldarexEventArgs<T>();
                SetEventArgsError(beldarexEventArgs);
                notifyDelegate(sender, beldarexEventArgs, null, TagData);
            }
        }

        /// <summary>
        /// Fills the three error fields the same way for every kind of failure.
        /// </summary>
        private void SetEventArgsError(BeldarexEventArgs<T> eventArgs)
        {
            eventArgs.ErrorType = BeldarexResponseError.RequestTimeOut;
            eventArgs.ErrorMessage = string.Format("{0}; No data recieved while attempting to fetch data from the server.", eventArgs.ErrorType.ToString());
            eventArgs.Succeeded = false;
        }
    }
}
