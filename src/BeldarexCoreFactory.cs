/*
 * Creates the download connections, so callers do not use the constructors directly. None of these
 * methods starts a request; LaunchConnection on the returned object does that.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Info;

namespace Beldarex
{
    internal static class BeldarexCoreFactory
    {
        internal static BeldarexCoreDownloadData CreateDataDownloader(string url, OpenReadCompletedEventHandler dataNotifyDelegate, DownloadProgressChangedEventHandler progressChangedDelegate)
        {
            return new BeldarexCoreDownloadData(url, dataNotifyDelegate, progressChangedDelegate);
        }

        /// <summary>
        /// The address is built from the service base and urlSeed, with urlParams as the query
        /// string.
        /// </summary>
        internal static BeldarexCoreDownloadString<T> CreateStringDownloader<T>(Dictionary<string, string> urlParams, string urlSeed,
            BeldarexCoreDownloadString<T>.DownloadBeldarexStringCompletedEventHandler notifyDelegate, object tagData) where T : new()
        {
            return new BeldarexCoreDownloadString<T>(urlParams, urlSeed, notifyDelegate, tagData);
        }

        /// <summary>
        /// Uses url as given for both attempts, with no query string.
        /// </summary>
        internal static BeldarexCoreDownloadString<T> CreateStringDownloader<T>(string url, BeldarexCoreDownloadString<T>.DownloadBeldarexStringCompletedEventHandler notifyDelegate, object tagData) where T : new()
        {
            return new BeldarexCoreDownloadString<T>(url, notifyDelegate, tagData);
        }
    }
}
