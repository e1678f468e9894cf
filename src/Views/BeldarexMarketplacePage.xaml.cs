/*
 * Hosts a WebBrowser for the offer wall and video offers. Given a "url" query parameter, the page
 * just shows that address. Otherwise it listens for BeldarexOfferRequestCompleted and reopens the
 * last address from its history stack if there is one. Failing that, it asks BeldarexConnect for
 * an offer wall URL, optionally for a given currency, and loads the URL that arrives in
 * OnBeldarexOfferwallSuccess. Failed navigations to the video play address are parsed into a video
 * click, which is recorded before the video page opens. The back key walks the history stack
 * before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using System.ComponentModel;


namespace Beldarex.Views
{
    public partial class BeldarexMarketplacePage : PhoneApplicationPage
    {
        // navigationStack - navigation history for browser
        //	   used to handle webview-back-button (down on hardware) which does not reload last page
        private Stack<Uri> navigationStack = new Stack<Uri>();
        /// <summary>
        /// Created anew on each arrival at the page and set as its whole content.
        /// </summary>
        private WebBrowser marketplaceBrowser;

        public BeldarexMarketplacePage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.marketplaceBrowser = new WebBrowser();
            this.marketplaceBrowser.Navigated += this.MarketplaceBrowser_Navigated;
            this.marketplaceBrowser.Navigating += this.MarketplaceBrowser_Navigating;
            this.marketplaceBrowser.NavigationFailed += this.MarketplaceBrowser_NavigationFailed;

            this.marketplaceBrowser.IsScriptEnabled = true;
            this.Content = this.marketplaceBrowser;
            base.OnNavigatedTo(e);

            string url = null;
            this.NavigationContext.QueryString.TryGetValue("url", out url);

            // This path returns before subscribing to the offer event, so no offer wall result
            // reaches this visit. Removing the handler in OnNavigatedFrom is then a no-op.
            if (!string.IsNullOrEmpty(url))
            {
                this.marketplaceBrowser.Navigate(new Uri(url, UriKind.Absolute));
                return;
            }

            // Paired with the removal in OnNavigatedFrom, so the handler is attached only while
            // the page is shown.
            BeldarexConnect.Instance.BeldarexOfferRequestCompleted += OnBeldarexOfferwallSuccess;

            // When returning to the page, the top address is popped because reopening it makes
            // Navigated push it again.
            if (this.navigationStack.Count > 0)
            {
                var uri = this.navigationStack.Pop();
                if (uri != null)
                {
                    this.marketplaceBrowser.Navigate(uri);
                    return;
                }
            }

            string currencyid = null;
            this.NavigationContext.QueryString.TryGetValue("currency_id", out currencyid);

            // The currency request needs both parameters. A currency_id without currency_selector
            // falls through to the plain RequestShowOffers.
            if (!string.IsNullOrEmpty(currencyid))
            {
                string currencyselector = null;
                this.NavigationContext.QueryString.TryGetValue("currency_selector", out currencyselector);

                if (!string.IsNullOrEmpty(currencyselector))
                {
                    // bool.Parse accepts only "true" or "false" in any case and throws
                    // FormatException on anything else.
                    BeldarexConnect.Instance.RequestShowOffersWithCurrencyID(currencyid, bool.Parse(currencyselector));
                    return;
                }
            }

            BeldarexConnect.Instance.RequestShowOffers();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            BeldarexConnect.Instance.BeldarexOfferRequestCompleted -= this.OnBeldarexOfferwallSuccess;

            base.OnNavigatedFrom(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (NavigateWebBrowserBack())
            {
                e.Cancel = true;
            }
            else
            {
                base.OnBackKeyPress(e);
            }
        }

        /// <summary>
        /// Example: history [A, B, C] with C current pops C and B and navigates to B, which
        /// Navigated pushes again, leaving [A, B]. With one entry or none, the stack is cleared and
        /// false hands the back key to the page.
        /// </summary>
        private bool NavigateWebBrowserBack()
        {
            // to allow non java script driven hardware back to work.
            if (this.navigationStack.Count > 1)
            {
                this.navigationStack.Pop();
                var uri = this.navigationStack.Pop();
                if (uri != null)
                {
                    this.marketplaceBrowser.Navigate(uri);
                    return true;
                }
            }
            else
                this.navigationStack.Clear();

            return false;
        }

        /// <summary>
        /// Failed requests are ignored and the browser stays as it was.
        /// </summary>
        void OnBeldarexOfferwallSuccess(object sender, BeldarexEventArgs<Models.BeldarexURLModel> e)
        {
            if (e.Succeeded)
            {
                string url = e.Model.URL;

                if(BeldarexConnect.Instance.VideoOffersController.VideoOffersEnabled)
                {
                    url = string.Format("{0}&{1}", url, "all_videos=true");
                }


                this.marketplaceBrowser.IsScriptEnabled = true;
                this.marketplaceBrowser.Navigate(new Uri(url, UriKind.Absolute));
            }
        }

        private void MarketplaceBrowser_Navigating(object sender, NavigatingEventArgs e)
        {

        }

        private void MarketplaceBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            this.navigationStack.Push(e.Uri);
        }

        /// <summary>
        /// The prefix match here is case-sensitive; VideoOffers checks it again while ignoring
        /// case.
        /// </summary>
        private void MarketplaceBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (e.Uri.OriginalString.StartsWith("http://video.adservice.example/play?"))
            {
                // If a click url is found in the url, video ad was clicked and we want to record it and let the observers know.
                this.VideoOffers(e.Uri.OriginalString);
            }
        }

        void VideoOffers(string url)
        {
            if (!string.IsNullOrEmpty(url) && url.StartsWith("http://video.adservice.example/play?", StringComparison.CurrentCultureIgnoreCase))
            {
                string urlstring = url.Replace("http://video.adservice.example/play?", string.Empty);
                string[] urlparams = urlstring.Split('&');
                string videoid = null, clickURL = null, reward = null;
                int amount = 0;

                foreach (var parameter in urlparams)
                {
                    // Parameters are matched with Contains rather than by prefix, and tested in
                    // this order. The first name found anywhere in a part decides which field that
                    // part fills.
                    if (parameter.Contains("video_id="))
                    {
                        videoid = parameter.Replace("video_id=", string.Empty);
                    }
                    else if (parameter.Contains("click_url="))
                    {
                        clickURL = parameter.Replace("click_url=", string.Empty);
                    }
                    else if (parameter.Contains("amount="))
                    {
                        try
                        {
                            // An amount that is not a valid Int32 becomes 0 instead of stopping
                            // the parse.
                            amount = Convert.ToInt32(parameter.Replace("amount=", string.Empty));
                        }
                        catch
                        {
                            amount = 0;
                        }
                    }
                    else if (parameter.Contains("currency_name="))
                    {
                        reward = parameter.Replace("currency_name=", string.Empty);
                        reward = Uri.UnescapeDataString(reward);
                    }
                }

                // Without a video id or a click URL, nothing is recorded and no video opens. A
                // missing currency name only falls back to "currency".
                if (string.IsNullOrEmpty(videoid))
                {
                    return;
                }
                if (string.IsNullOrEmpty(clickURL))
                {
                    return;
                }
                if (string.IsNullOrEmpty(reward))
                {
                    reward = "currency";
                }

                // The click is recorded before the video page opens.
                BeldarexConnect.Instance.RecordVideoClick(videoid, reward, amount, clickURL);

                this.PlayVideo(videoid);
            }
        }

        private void PlayVideo(string videoID)
        {
            // Example: videoID "42" navigates to "BeldarexVideoPage.xaml?offerid=42", with the id
            // inserted as it stands.
            BeldarexConnect.Instance.NavigateToPage(string.Format("BeldarexVideoPage.xaml?offerid={0}", videoID));
        }
    }
}
