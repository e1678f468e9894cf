/*
 * Checks what Connect does for message boxes, page navigation, browser launches and offer-wall
 * requests. Message and browser checks read the captured text output, and navigation checks read
 * the frame's Source address. The offer-wall test subscribes a recorder to the completion event,
 * then awaits one result per request in the order the requests were made.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Beldarex.Models;
using Xunit;

namespace Beldarex.Tests
{
    public class MessageAndNavigationTests : BeldarexTest
    {
        [Fact]
        public async Task ShowMessageShowsTextAndCaptionAndHandsOnOK()
        {
            // The callback completes this task source, so the test can await the button result the
            // dialog hands back, and WaitAsync makes a missing callback fail after 30 seconds
            // instead of hanging.
            TaskCompletionSource<MessageBoxResult> answered = new TaskCompletionSource<MessageBoxResult>();
            Connect.ShowMessage("Hello", "Greeting", MessageBoxButton.OK, r => answered.SetResult(r));
            Assert.Equal(MessageBoxResult.OK, await answered.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Connect.ShowMessage(null, "Empty", MessageBoxButton.OK, null);

            string output = await ShownOutput();
            Assert.Contains("MessageBox: Greeting: Hello" + Environment.NewLine, output);
            Assert.Contains("MessageBox: Empty: " + Environment.NewLine, output);
        }

        [Fact]
        public void ShowOffersNavigatesToTheMarketplacePage()
        {
            Connect.ShowOffers();
            Assert.Equal("/Beldarex;component/Views/BeldarexMarketplacePage.xaml", Frame.Source.OriginalString);

            Connect.ShowOffersWithCurrencyID("gold", true);
            Assert.Equal("/Beldarex;component/Views/BeldarexMarketplacePage.xaml?currency_id=gold&currency_selector=true", Frame.Source.OriginalString);
        }

        [Fact]
        public void LaunchWebBrowserTaskOpensOnlyAbsoluteAddresses()
        {
            Connect.LaunchWebBrowserTask("relative/page");
            Connect.LaunchWebBrowserTask("http://example.org/page");
            // Equality rather than Contains proves the relative path wrote nothing and only the
            // absolute address was opened.
            Assert.Equal("WebBrowserTask: http://example.org/page" + Environment.NewLine, Output.ToString());
        }

        [Fact]
        public async Task TheOfferWallAddressCarriesItsParameters()
        {
            Recorder<BeldarexURLModel> offers = new Recorder<BeldarexURLModel>();
            Connect.BeldarexOfferRequestCompleted += offers.Record;

            Connect.RequestShowOffers();
            Connect.RequestShowOffersWithCurrencyID("gold", true);

            // The first event must come from RequestShowOffers and the second from the call with a
            // currency ID.
            BeldarexEventArgs<BeldarexURLModel> wall = await offers.Next();
            Assert.True(wall.Succeeded);
            Assert.StartsWith(Service.BaseURL + "get_offers/webpage?", wall.Model.URL);
            Assert.Contains("publisher_user_id=" + Connect.UserID, wall.Model.URL);
            BeldarexEventArgs<BeldarexURLModel> withCurrency = await offers.Next();
            Assert.Contains("currency_id=gold", withCurrency.Model.URL);
            Assert.Contains("currency_selector=1", withCurrency.Model.URL);
        }
    }
}
