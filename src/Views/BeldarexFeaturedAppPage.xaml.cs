/*
 * Hosts a WebBrowser that shows a featured-app page given by the "url" query parameter. It keeps
 * its own stack of visited addresses, so the hardware back key steps back through the browser
 * before leaving the page. Each visit to the page creates a new browser, and if the stack still
 * holds addresses the last one is reopened instead of the url parameter. Failed navigations to
 * addresses ending in "dismiss" or "showOffers" are treated as commands: close the page, or open
 * the offer wall with the currency taken from the url.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Beldarex.Views
{
    public partial class BeldarexFeaturedAppPage : PhoneApplicationPage
    {
        // navigationStack - navigation history for browser
        //	   used to handle webview-back-button (down on hardware) which does not reload last page
        private Stack<Uri> navigationStack = new Stack<Uri>();
        // If show offers is used as a call to action, offers will be shown
        private string currencyID;

        /// <summary>
        /// Recreated on every arrival at the page and set as its whole content.
        /// </summary>
        private WebBrowser featuredAppBrowser;

        public BeldarexFeaturedAppPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancelling the event keeps the page open while the browser steps back. Otherwise the
        /// page's normal back navigation runs.
        /// </summary>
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

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.featuredAppBrowser = new WebBrowser();
            this.featuredAppBrowser.Navigated += this.FeaturedAppBrowser_Navigated;
            this.featuredAppBrowser.Navigating += this.FeaturedAppBrowser_Navigating;
            this.featuredAppBrowser.NavigationFailed += this.FeaturedAppBrowser_NavigationFailed;

            this.featuredAppBrowser.IsScriptEnabled = true;
            this.Content = this.featuredAppBrowser;
            base.OnNavigatedTo(e);
            // When returning to the page, the top address is popped because reopening it makes
            // Navigated push it again.
            if (this.navigationStack.Count > 0)
            {
                var uri = this.navigationStack.Pop();
                if (uri != null)
                {
                    this.featuredAppBrowser.Navigate(uri);
                    return;
                }
            }

            string url = null;
            this.NavigationContext.QueryString.TryGetValue("url", out url);

            if (!string.IsNullOrEmpty(url))
            {
                const string currencykey = "currency_id=";
                if (!string.IsNullOrEmpty(url))
                {
                    string[] urlcomponents = url.Split('&');
                    foreach (string component in urlcomponents)
                    {
                        if (component.StartsWith(currencykey))
                        {
                            this.currencyID = component.Substring(currencykey.Length);
                            break;
                        }
                    }
                }
                // UriKind.Absolute makes a relative url throw UriFormatException.
                this.featuredAppBrowser.Navigate(new Uri(url, UriKind.Absolute));
            }
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            try
            {
                // Asks the loaded page to run its "init" script after rotation. Any exception from
                // InvokeScript is swallowed.
                this.featuredAppBrowser.InvokeScript("init");
            }
            catch (Exception)
            {
            }
        }

        private void FeaturedAppBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
        }

        private void FeaturedAppBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Each completed navigation, including those started by NavigateWebBrowserBack and
            // OnNavigatedTo, pushes its address, so the top of the stack is the most recently
            // loaded page.
            this.navigationStack.Push(e.Uri);
        }

        /// <summary>
        /// Only failed navigations are inspected, so these endings act as commands only when the
        /// browser cannot load the address. The checks are case-sensitive.
        /// </summary>
        private void FeaturedAppBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            //if url ends with "dismiss" and navigation fails, then close webbrowser.
            if (e.Uri.OriginalString.EndsWith("dismiss"))
            {
                this.FeaturedAppClicked(e.Uri.OriginalString);
            }
            else if (e.Uri.OriginalString.EndsWith("showOffers"))
            {
                // Launch Offerwall
                if (!string.IsNullOrEmpty(currencyID))
                {
                    BeldarexConnect.Instance.ShowOffersWithCurrencyID(currencyID, false);
                }
                else
                {
                    BeldarexConnect.Instance.ShowOffers();
                }
            }
        }

        /// <summary>
        /// Example: stack [A, B, C] with C on top pops C and B and navigates to B, which Navigated
        /// pushes back, leaving [A, B]. With one entry or none, the stack is emptied and false lets
        /// the page itself go back.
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
                    this.featuredAppBrowser.Navigate(uri);
                    return true;
                }
            }
            else
                this.navigationStack.Clear();

            return false;
        }

        /// <summary>
        /// The url argument is not used; the page simply navigates back.
        /// </summary>
        private void FeaturedAppClicked(string url)
        {
            NavigationService.GoBack();
        }
    }
}
