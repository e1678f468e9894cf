// Stands in for the Beldarex offer web service, an ad service that can't be had here. It answers
// each path that the library calls, in the XML its controllers parse, from what the request
// carries; balances and video clicks live in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace OfferService
{
    public sealed class OfferServer : IDisposable
    {
        private const string CurrencyName = "Gold Coins";
        private const string FeaturedStoreID = "standin-featured-app";
        // A blank 1x1 GIF.
        private const string PlaceholderImage = "R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";

        private static readonly string[][] Videos =
        {
            new[] { "video-1", "Stand-in video one", "25" },
            new[] { "video-2", "Stand-in video two", "40" }
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly object stateLock = new object();
        private readonly Dictionary<string, int> balances = new Dictionary<string, int>();
        private readonly HashSet<string> clickedVideos = new HashSet<string>();

        public string BaseURL { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1 at the given port, or at a free one when port is 0.
        /// </summary>
        public OfferServer(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseURL = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(BaseURL);
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The video click address, what the offer wall's click_url carries.
        /// </summary>
        public string VideoClickURL(string offerID)
        {
            return BaseURL + "video_click/" + offerID;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            NameValueCollection query = context.Request.QueryString;
            string reply;
            lock (stateLock)
            {
                reply = Reply(path, query);
            }
            if (reply == null)
            {
                context.Response.StatusCode = 404;
                reply = string.Empty;
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = reply.StartsWith("<") ? "text/xml" : "text/plain";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string Reply(string path, NameValueCollection query)
        {
            string userID = query["publisher_user_id"] ?? string.Empty;
            int tapPoints;
            int.TryParse(query["tap_points"], out tapPoints);
            switch (path)
            {
                case "connect":
                    string appID = query["app_id"];
                    string[] video = Videos.FirstOrDefault(v => v[0] == appID);
                    if (video != null && clickedVideos.Remove(appID))
                    {
                        balances[userID] = Balance(userID) + int.Parse(video[2]);
                    }
                    bool success = !string.IsNullOrEmpty(appID) && !string.IsNullOrEmpty(query["udid"]);
                    return ReturnObject(new XElement("Success", success ? "true" : "false"));
                case "get_vg_store_items/user_account":
                    return UserAccount(userID);
                case "points/award":
                    balances[userID] = Balance(userID) + tapPoints;
                    return UserAccount(userID);
                case "points/spend":
                    if (tapPoints > Balance(userID))
                    {
                        return ReturnObject(new XElement("Success", "false"), new XElement("Message", "Balance too low to spend " + tapPoints));
                    }
                    balances[userID] = Balance(userID) - tapPoints;
                    return UserAccount(userID);
                case "display_ad":
                    return new XElement("BeldarexAd",
                        new XElement("ClickURL", BaseURL + "click?" + Carried(query, "size", "currency_id")),
                        new XElement("Image", PlaceholderImage)).ToString();
                case "get_offers/featured":
                    return ReturnObject(new XElement("OfferArray", new XElement("BeldarexApp",
                        new XElement("StoreID", FeaturedStoreID),
                        new XElement("FullScreenAdURL", BaseURL + "get_offers/fullscreenad?" + Carried(query, "publisher_user_id", "currency_id")))));
                case "videos":
                    return new XElement("BeldarexVideos", Videos.Select(v => new XElement("BeldarexVideo",
                        new XElement("OfferID", v[0]),
                        new XElement("Name", v[1]),
                        new XElement("Amount", v[2]),
                        new XElement("CurrencyName", CurrencyName),
                        new XElement("VideoURL", BaseURL + "media/" + v[0] + ".mp4"),
                        new XElement("IconURL", BaseURL + "media/" + v[0] + ".png"),
                        new XElement("Buttons",
                            new XElement("Button", new XElement("Name", "Visit"), new XElement("URL", BaseURL + "site/" + v[0])),
                            new XElement("Button", new XElement("Name", "Call"), new XElement("URL", "tel:5550100")))))).ToString();
            }
            if (path.StartsWith("video_click/"))
            {
                string offerID = path.Substring("video_click/".Length);
                if (Videos.Any(v => v[0] == offerID))
                {
                    clickedVideos.Add(offerID);
                    return "OK";
                }
            }
            return null;
        }

        private int Balance(string userID)
        {
            int balance;
            balances.TryGetValue(userID, out balance);
            return balance;
        }

        private string UserAccount(string userID)
        {
            return ReturnObject(new XElement("Success", "true"), new XElement("UserAccountObject",
                new XElement("TapPoints", Balance(userID)),
                new XElement("CurrencyName", CurrencyName),
                new XElement("PointsID", userID)));
        }

        private static string ReturnObject(params XElement[] children)
        {
            return new XElement("BeldarexConnectReturnObject", children).ToString();
        }

        /// <summary>
        /// The named parameters that the request carries, as a query string.
        /// </summary>
        private static string Carried(NameValueCollection query, params string[] names)
        {
            return string.Join("&", names.Where(n => query[n] != null).Select(n => n + "=" + Uri.EscapeDataString(query[n])));
        }
    }
}
