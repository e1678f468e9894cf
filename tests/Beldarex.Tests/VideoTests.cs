/*
 * Checks video offers: a recorded and completed video raises the balance by its amount, and
 * reconnecting on a cellular network turns video offers off. The offer list loads in the
 * background, so the tests poll with WaitUntil rather than reading state right away.
 */
using System.Threading.Tasks;
using Beldarex.Models;
using Microsoft.Phone.Net.NetworkInformation;
using Xunit;

namespace Beldarex.Tests
{
    public class VideoTests : BeldarexTest
    {
        [Fact]
        public async Task AWatchedVideoRaisesTheBalanceByItsAmount()
        {
            // The offer is read only once it is listed and the controller is no longer busy.
            await WaitUntil(() => Connect.GetVideoAdByOfferID("video-1") != null && !Connect.VideoOffersController.IsBusy);
            BeldarexVideoAdModel video = Connect.GetVideoAdByOfferID("video-1");
            Assert.Equal(25, video.Amount);
            Assert.Equal(2, video.Buttons.Count);

            Recorder<BeldarexUserAccountModel> points = new Recorder<BeldarexUserAccountModel>();
            Connect.BeldarexPointsRequestCompleted += points.Record;
            Connect.RecordVideoClick(video.OfferID, video.CurrencyName, video.Amount, Service.VideoClickURL(video.OfferID));
            int balance = 0;
            // Polls up to 100 times, 50 ms apart, re-sending the completion and re-reading the
            // balance, and stops at the first non-zero balance.
            for (int i = 0; i < 100 && balance == 0; i++)
            {
                await Task.Delay(50);
                Connect.RequestVideoCompleteWithOfferID(video.OfferID);
                Connect.GetTapPoints();
                balance = (await points.Next()).Model.Points;
            }
            Assert.Equal(25, balance);
        }

        [Fact]
        public async Task NoVideoListIsFetchedOnACellularNetwork()
        {
            // Waiting for offers to be enabled first means the later check sees a real change to
            // disabled.
            await WaitUntil(() => Connect.VideoOffersController.VideoOffersEnabled);
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            try
            {
                await Connected("StandIn-App", "secret");
                await WaitUntil(() => !Connect.VideoOffersController.VideoOffersEnabled);
            }
            finally
            {
                // Restores the wireless type even on failure, so later tests don't inherit the
                // cellular setting.
                NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            }
        }
    }
}
