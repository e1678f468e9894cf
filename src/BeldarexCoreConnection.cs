/*
 * Base class for one HTTP GET made with WebClient, with one retry and a 30-second timeout per
 * attempt. A subclass supplies OpenWebClientAsync, which creates the WebClient, hooks its
 * completed event to OnWebClientReadCompleted and starts the download. LaunchConnection builds the
 * address with RequestURL and calls OpenWebClientAsync. OnWebClientReadCompleted then does one of
 * three things: hands the result to OnWebClientReadSucceeded, starts the second attempt, or gives
 * up through OnWebClientReadFailed. ParseReturnObjectAsXElement and ValidateResponseReturnedObject
 * let subclasses turn a downloaded string into an XML root and check it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Phone.Info;
using System.Threading;

namespace Beldarex
{
    internal abstract class BeldarexCoreConnection
    {
        /// <summary>
        /// Root element names that ValidateResponseReturnedObject accepts, compared without regard
        /// to case.
        /// </summary>
        protected const string TJC_CORE_RETURN_OBJ_STR = "BeldarexConnectReturnObject";
        protected const string TJC_CORE_AD_STR = "BeldarexAd";
        protected const string TJC_CORE_VIDEO_AD_STR = "BeldarexVideos";
        /// <summary>
        /// Static, so every connection shares it: once the connection error message has been shown,
        /// it is not shown again until some request succeeds and clears the flag.
        /// </summary>
        protected static bool NetworkFailureShown { get; set; }

        /// <summary>
        /// Counts attempts started, not failures: 0 before the first, 1 after it, 2 after the
        /// retry. Nothing in this class resets it, so one instance makes at most two attempts.
        /// </summary>
        protected int RetryCount { get; set; }
        protected Timer CancelTimer { get; set; }
        protected WebClient URLRequest { get; set; }

        protected Dictionary<string, string> URLParameters { get; set; }
        protected string OriginalURL { get; set; }
        protected string AlternateURL { get; set; }

        /// <summary>
        /// Opaque value that subclasses pass back to their completion handler unchanged.
        /// </summary>
        protected object TagData { get; set; }

        protected abstract void OpenWebClientAsync(Uri uri);
        protected abstract void OnWebClientReadSucceeded(object sender, AsyncCompletedEventArgs eventArgs);
        protected abstract void OnWebClientReadFailed(object sender, AsyncCompletedEventArgs eventArgs);

        /// <summary>
        /// False before the first attempt, while URLRequest is still null.
        /// </summary>
        internal bool IsBusy
        {
            get
            {
                return URLRequest != null && URLRequest.IsBusy;
            }
        }
        
        internal void LaunchConnection()
        {
            // One-shot timer that fires once after 30 000 ms and calls CancelAsync. That turns a
            // stalled download into a cancelled one, which OnWebClientReadCompleted then treats as
            // a failure and may retry.
            CancelTimer = new Timer(CancelAsync, null, 30000, Timeout.Infinite);

            // RequestURL is read before RetryCount is incremented, so the first attempt (count 0)
            // goes to OriginalURL and the second (count 1) to AlternateURL.
            Uri request = new Uri(this.RequestURL(), UriKind.Absolute);
            this.OpenWebClientAsync(request);
            RetryCount++;
        }

        /// <summary>
        /// Generic so each subclass can bind this one method to its WebClient event's own delegate
        /// type. Trace: the first attempt fails with RetryCount 1, so the second branch relaunches.
        /// If the second attempt also fails, RetryCount is 2 and control falls to the last branch.
        /// Each branch stops the current attempt's timer before passing control on.
        /// </summary>
        protected void OnWebClientReadCompleted<T>(object sender, T eventArgs) where T : AsyncCompletedEventArgs
        {
            if (!eventArgs.Cancelled && eventArgs.Error == null)
            {
                // Any success re-enables the connection error message for later failures.
                NetworkFailureShown = false;
                CancelTimer.Dispose();
                OnWebClientReadSucceeded(sender, eventArgs);
            }
            else if ((eventArgs.Cancelled || eventArgs.Error != null) && this.RetryCount < 2)
            {
                CancelTimer.Dispose();
                this.LaunchConnection();
            }
            else
            {
                // The error message appears only when the device reports no network. A server
                // error or timeout on a working network just reaches OnWebClientReadFailed.
                if (!BeldarexConnect.Instance.HasNetworkConnection || BeldarexConnect.Instance.CurrentNetworkType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None)
                {
                    ShowNetworkFailure();
                }
                CancelTimer.Dispose();
                OnWebClientReadFailed(sender, eventArgs);
            }
        }

        private void ShowNetworkFailure()
        {
            if (!NetworkFailureShown)
            {
                NetworkFailureShown = true;
                BeldarexConnect.Instance.TryShowConnectionErrorMessage(this);
            }
        }

        /// <summary>
        /// Takes an object so it matches TimerCallback. It does nothing if the request has already
        /// finished.
        /// </summary>
        internal void CancelAsync(Object state)
        {
            if (this.URLRequest != null && this.URLRequest.IsBusy)
            {
                this.URLRequest.CancelAsync();
            }
        }

        internal string RequestURL()
        {
            string url = null, connectionSeed = (this.RetryCount == 0) ? this.OriginalURL : this.AlternateURL;

            // Only the address is escaped here; URLEncodeBindings has already escaped each value.
            if (this.URLParameters == null)
            {
                url = Uri.EscapeUriString(connectionSeed);
            }
            else
            {
                url = string.Format("{0}?{1}", Uri.EscapeUriString(connectionSeed), URLEncodeBindings());
            }

            return url;
        }

        /// <summary>
        /// Escapes every key and value with EscapeDataString, so '&amp;', '=' and spaces inside
        /// them cannot break the query. Pairs are joined with '&amp;' in dictionary enumeration
        /// order: {a: "1", b: "x&amp;y"} gives "a=1&amp;b=x%26y".
        /// </summary>
        protected string URLEncodeBindings()
        {
            StringBuilder result = new StringBuilder(string.Empty);
            string s = null;

            foreach (var param in this.URLParameters)
            {
                s = null;

                if (result.Length > 0)
                {
                    s = string.Format("&{0}={1}", Uri.EscapeDataString(param.Key), Uri.EscapeDataString(param.Value));
                }
                else
                {
                    s = string.Format("{0}={1}", Uri.EscapeDataString(param.Key), Uri.EscapeDataString(param.Value));
                }

                if (s != null)
                {
                    result.Append(s);
                }
            }

            return result.ToString();
        }
        
        /// <summary>
        /// Uses the current culture's case rules. If either string is null the result is false,
        /// even when both are null.
        /// </summary>
        protected static bool CaseInsensitiveCompare(string str1, string str2)
        {
            if (str1 != null && str2 != null)
            {
                if (string.Equals(str1, str2, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the response is usable, otherwise the error kind. A null root means
        /// nothing could be parsed. A root whose name is not one of the three constants, or one
        /// with an ErrorMessage child, is StatusNotOK. XName.ToString includes any namespace, as in
        /// "{ns}BeldarexAd", so a namespaced root does not match.
        /// </summary>
        protected static BeldarexResponseError? ValidateResponseReturnedObject(XElement returnObj)
        {
            if (returnObj == null)
            {
                return BeldarexResponseError.InternetFailure;
            }

            string responseElementName = returnObj.Name.ToString();

            if (!CaseInsensitiveCompare(responseElementName, TJC_CORE_RETURN_OBJ_STR) &&
                !CaseInsensitiveCompare(responseElementName, TJC_CORE_AD_STR) &&
                !CaseInsensitiveCompare(responseElementName, TJC_CORE_VIDEO_AD_STR))
            {
                return BeldarexResponseError.StatusNotOK;
            }

            XElement child = returnObj.Element("ErrorMessage");
            if (child != null)
            {
                return BeldarexResponseError.StatusNotOK;
            }

            return null;
        }

        /// <summary>
        /// Yields null for a cancelled or failed download, a null body, or text that is not
        /// well-formed XML, so callers need only a null check. Result is read only after Cancelled
        /// and Error have been checked, since reading it on a failed download throws.
        /// </summary>
        protected static XElement ParseReturnObjectAsXElement(DownloadStringCompletedEventArgs eventArgs)
        {
            if (eventArgs.Cancelled)
            {
                return null;
            } if (eventArgs.Error != null)
            {
                return null;
            } if (eventArgs.Result == null)
            {
                return null;
            }

            try
            {
                XDocument xdoc = XDocument.Parse(eventArgs.Result);

                if (xdoc != null)
                {
                    return xdoc.Root;
                }
            }
            catch
            {
                //parsing failed, not much we can do at this point
            }

            return null;
        }        
    }
}
