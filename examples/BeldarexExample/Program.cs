/*
 * Runs a console driver for the Beldarex library. It sets up the application with a phone frame,
 * hooks a printer onto each completion event of the shared BeldarexConnect instance, then reads
 * commands from standard input until input ends. The first word of each line picks a library call
 * in Run. When that call answers through an event or a callback, the loop blocks on Delivered
 * until the handler signals it or 70 seconds pass, so one command's output comes before the next
 * command is read. Offers and points-earned events print but never signal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Controls;
using Beldarex;
using Beldarex.Models;

namespace BeldarexExample
{
    /// <summary>
    /// The app's part: it makes the Application and its frame, prints every event that
    /// BeldarexConnect.Instance delivers, and calls the method that each input line names.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Signalled by the awaited event handlers and by the message callback. As an
        /// AutoResetEvent, one Set releases one WaitOne, and a Set made while nothing waits stays
        /// pending and lets the next wait return at once.
        /// </summary>
        private static readonly AutoResetEvent Delivered = new AutoResetEvent(false);

        private static void Main()
        {
            // Made before the first use of BeldarexConnect.Instance, so an application and its
            // root frame already exist when the library starts.
            new Application().RootVisual = new PhoneApplicationFrame();
            BeldarexConnect beldarex = BeldarexConnect.Instance;
            beldarex.BeldarexConnectCompleted += (s, e) => Print("Connect", e, "URL=" + e.Model.URL, true);
            beldarex.BeldarexOfferRequestCompleted += (s, e) => Print("Offers", e, "URL=" + e.Model.URL, false);
            beldarex.BeldarexPointsRequestCompleted += (s, e) => Print("Points", e, Account(e.Model), true);
            beldarex.BeldarexPointsEarnedRequestCompleted += (s, e) => Print("PointsEarned", e, Account(e.Model), false);
            beldarex.BeldarexBannerAdRequestCompleted += (s, e) => Print("BannerAd", e, string.Format("Size={0} ClickURL={1} ImageData={2} bytes",
                e.Model.Size, e.Model.ClickURL, e.Model.ImageData == null ? 0 : e.Model.ImageData.Length), true);
            beldarex.BeldarexFeaturedAppRequestCompleted += (s, e) => Print("FeaturedApp", e, string.Format("StoreID={0} FullScreenAdURL={1}",
                e.Model.StoreID, e.Model.FullScreenAdURL), true);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries drops runs of spaces, so a blank line gives no words and is
                // skipped, and "spend   5" still has "5" as words[1].
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // rest is the line after the command word, with inner spaces kept: "message  hello
                // world " gives "hello  world". Only the message command uses it.
                if (words.Length > 0 && Run(beldarex, words, line.Trim().Substring(words[0].Length).Trim()))
                {
                    // Waits for a handler or callback to call Set; after 70 seconds the loop goes
                    // on without it.
                    Delivered.WaitOne(TimeSpan.FromSeconds(70));
                }
            }
        }

        /// <summary>
        /// Calls the method the command names; true when that call raises an event to wait for.
        /// </summary>
        private static bool Run(BeldarexConnect beldarex, string[] words, string rest)
        {
            // Arguments are read from fixed positions, so each command must be followed by every
            // word it indexes; for connect these are the app ID and the secret key.
            switch (words[0])
            {
                case "connect":
                    beldarex.RequestBeldarexConnect(words[1], words[2]);
                    return true;
                case "action":
                    beldarex.RequestActionComplete(words[1]);
                    return true;
                case "userid":
                    beldarex.SetUserID(words[1]);
                    return false;
                case "multiplier":
                    // Invariant culture, so "1.5" parses the same on a machine whose culture
                    // writes decimals with a comma.
                    BeldarexConnect.SetCurrencyMultiplier(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return false;
                case "params":
                    foreach (KeyValuePair<string, string> parameter in beldarex.DebugGenericParameters())
                    {
                        Console.WriteLine("{0}={1}", parameter.Key, parameter.Value);
                    }
                    return false;
                case "points":
                    beldarex.GetTapPoints();
                    return true;
                case "spend":
                    beldarex.SpendTapPoints(int.Parse(words[1]));
                    return true;
                case "award":
                    beldarex.AwardTapPoints(int.Parse(words[1]));
                    return true;
                case "banner":
                    // In the sized form, e.g. "banner SIZE_640X100 gold", the size must match a
                    // TJC_AD_BANNERSIZE member name exactly. The currency ID is optional and is
                    // passed as null when left out.
                    if (words.Length == 1)
                    {
                        beldarex.GetBannerAd();
                    }
                    else
                    {
                        BeldarexConnect.TJC_AD_BANNERSIZE size = Enum.Parse<BeldarexConnect.TJC_AD_BANNERSIZE>(words[1]);
                        beldarex.GetBannerAdWithCurrencyID(size, words.Length > 2 ? words[2] : null);
                    }
                    return true;
                case "featured":
                    if (words.Length > 1)
                    {
                        beldarex.GetFeaturedAppWithCurrencyID(words[1]);
                    }
                    else
                    {
                        beldarex.GetFeaturedApp();
                    }
                    return true;
                case "featuredcount":
                    beldarex.SetFeaturedAppDisplayCount(int.Parse(words[1]));
                    return false;
                case "showfeatured":
                    beldarex.ShowFeaturedApp();
                    return false;
                case "offers":
                    // The currency form needs both a currency ID and true or false; "offers gold"
                    // alone falls back to ShowOffers.
                    if (words.Length > 2)
                    {
                        beldarex.ShowOffersWithCurrencyID(words[1], bool.Parse(words[2]));
                    }
                    else
                    {
                        beldarex.ShowOffers();
                    }
                    return false;
                case "video":
                    // The video lookup returns its model directly, so there is nothing to wait
                    // for.
                    PrintVideo(beldarex.GetVideoAdByOfferID(words[1]));
                    return false;
                case "message":
                    // The answer arrives through this callback, which signals Delivered itself
                    // rather than going through Print.
                    beldarex.ShowMessage(rest, "Example", MessageBoxButton.OK, r =>
                    {
                        Console.WriteLine("Message answered {0}", r);
                        Delivered.Set();
                    });
                    return true;
                case "browser":
                    beldarex.LaunchWebBrowserTask(words[1]);
                    return false;
            }
            // Reached only when no case matched, since every case returns.
            Console.WriteLine("Unknown command: {0}", words[0]);
            return false;
        }

        private static void Print(string name, IBeldarexEventArgs e, string fields, bool awaited)
        {
            Console.WriteLine("{0}: Succeeded={1} ErrorType={2} ErrorMessage={3} {4}", name, e.Succeeded, e.ErrorType, e.ErrorMessage, fields);
            // awaited is true for the events that answer a command Run waits on; a Set for any
            // other event would stay pending and end a later wait early.
            if (awaited)
            {
                Delivered.Set();
            }
        }

        private static string Account(BeldarexUserAccountModel model)
        {
            return string.Format("Points={0} CurrencyName={1} PointsID={2} Type={3}", model.Points, model.CurrencyName, model.PointsID, model.Type);
        }

        private static void PrintVideo(BeldarexVideoAdModel video)
        {
            if (video == null)
            {
                Console.WriteLine("Video: none");
                return;
            }
            Console.WriteLine("Video: OfferID={0} Name={1} Amount={2} CurrencyName={3} VideoURL={4} IconURL={5}",
                video.OfferID, video.Name, video.Amount, video.CurrencyName, video.VideoURL, video.IconURL);
            // A null Buttons list prints no button lines instead of failing.
            foreach (BeldarexVideoAdButtonModel button in video.Buttons ?? new List<BeldarexVideoAdButtonModel>())
            {
                Console.WriteLine("  Button: {0} {1}", button.Name, button.URL);
            }
        }
    }
}
