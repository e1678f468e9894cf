using System;
using System.Text;
using System.Threading.Tasks;
using Beldarex.Models;
using Xunit;

namespace Beldarex.Tests
{
    public class AdTests : BeldarexTest
    {
        [Fact]
        public async Task GetBannerAdDeliversTheImageAndClickAddress()
        {
            Recorder<BeldarexBannerAdModel> banners = new Recorder<BeldarexBannerAdModel>();
            Connect.BeldarexBannerAdRequestCompleted += banners.Record;

            Connect.GetBannerAd(BeldarexConnect.TJC_AD_BANNERSIZE.SIZE_640X100);
            BeldarexEventArgs<BeldarexBannerAdModel> banner = await banners.Next();
            Assert.True(banner.Succeeded);
            Assert.Equal("SIZE_640X100", banner.Model.Size);
            // The first six bytes must be the GIF header, which shows that the Image text from the
            // service arrives decoded into bytes.
            Assert.Equal("GIF89a", Encoding.ASCII.GetString(banner.Model.ImageData, 0, 6));
            Assert.Equal(Service.BaseURL + "click?size=SIZE_640X100", banner.Model.ClickURL);

            Connect.GetBannerAdWithCurrencyID(BeldarexConnect.TJC_AD_BANNERSIZE.SIZE_640X100, "gold coins");
            // Uri.EscapeDataString turns the space in "gold coins" into %20, and currency_id
            // follows size after an ampersand.
            Assert.EndsWith("&currency_id=gold%20coins", (await banners.Next()).Model.ClickURL);
        }

        [Fact]
        public async Task ShowFeaturedAppOpensTheFetchedApp()
        {
            Recorder<BeldarexFeaturedAppModel> featured = new Recorder<BeldarexFeaturedAppModel>();
            Connect.BeldarexFeaturedAppRequestCompleted += featured.Record;

            Connect.GetFeaturedAppWithCurrencyID("gold");
            BeldarexEventArgs<BeldarexFeaturedAppModel> app = await featured.Next();
            Assert.True(app.Succeeded);
            Assert.Equal("standin-featured-app", app.Model.StoreID);
            Assert.StartsWith(Service.BaseURL + "get_offers/fullscreenad?", app.Model.FullScreenAdURL);
            Assert.Contains("currency_id=gold", app.Model.FullScreenAdURL);

            Connect.ShowFeaturedApp();
            // The stubbed frame records the last address it navigated to. The ad URL is escaped so
            // that its own ? and & stay inside the url parameter.
            Assert.Equal("/Beldarex;component/Views/BeldarexFeaturedAppPage.xaml?url=" + Uri.EscapeDataString(app.Model.FullScreenAdURL), Frame.Source.OriginalString);
        }

        [Fact]
        public async Task TheFeaturedAppIsShownAsOftenAsTheDisplayCountAllows()
        {
            Recorder<BeldarexFeaturedAppModel> featured = new Recorder<BeldarexFeaturedAppModel>();
            Connect.BeldarexFeaturedAppRequestCompleted += featured.Record;
            // A count of 0 makes the next fetch fail; the count is then raised to allow two
            // fetches.
            Connect.SetFeaturedAppDisplayCount(0);
            Connect.GetFeaturedApp();
            Assert.False((await featured.Next()).Succeeded);
            Connect.SetFeaturedAppDisplayCount(2);

            for (int i = 0; i < 2; i++)
            {
                Connect.GetFeaturedApp();
                Assert.True((await featured.Next()).Succeeded);
            }
            Connect.GetFeaturedApp();
            BeldarexEventArgs<BeldarexFeaturedAppModel> capped = await featured.Next();
            // The third fetch fails even though the service could answer. ErrorType stays NoError,
            // so only the message tells that the display limit refused it.
            Assert.False(capped.Succeeded);
            Assert.Equal(BeldarexResponseError.NoError, capped.ErrorType);
            Assert.Contains("max display count", capped.ErrorMessage);
        }
    }
}
