/*
 * Checks reading, awarding and spending points, and the separate event raised when a balance
 * rises. The constructor subscribes both recorders before any test body runs, so each test sees
 * every event its own calls raise. The tests expect each one to start at a balance of zero, which
 * the spend-failure and award arithmetic rely on.
 */
using System.Threading.Tasks;
using Beldarex.Models;
using Xunit;

namespace Beldarex.Tests
{
    public class PointsTests : BeldarexTest
    {
        /// <summary>
        /// Collects replies to get, award and spend requests.
        /// </summary>
        private readonly Recorder<BeldarexUserAccountModel> points = new Recorder<BeldarexUserAccountModel>();
        /// <summary>
        /// Collects the earned events, which report only the increase in the balance.
        /// </summary>
        private readonly Recorder<BeldarexUserAccountModel> earned = new Recorder<BeldarexUserAccountModel>();

        public PointsTests()
        {
            Connect.BeldarexPointsRequestCompleted += points.Record;
            Connect.BeldarexPointsEarnedRequestCompleted += earned.Record;
        }

        [Fact]
        public async Task GetAwardAndSpendReportTheBalance()
        {
            Connect.GetTapPoints();
            BeldarexEventArgs<BeldarexUserAccountModel> refreshed = await points.Next();
            Assert.True(refreshed.Succeeded);
            Assert.Equal(0, refreshed.Model.Points);
            Assert.Equal("Gold Coins", refreshed.Model.CurrencyName);
            Assert.Equal(Connect.UserID, refreshed.Model.PointsID);
            Assert.Equal(BeldarexUserAccountModel.PointsType.PointsRefreshed, refreshed.Model.Type);

            Connect.AwardTapPoints(30);
            BeldarexEventArgs<BeldarexUserAccountModel> awarded = await points.Next();
            Assert.Equal(30, awarded.Model.Points);
            Assert.Equal(BeldarexUserAccountModel.PointsType.PointsAwarded, awarded.Model.Type);

            Connect.SpendTapPoints(12);
            BeldarexEventArgs<BeldarexUserAccountModel> spent = await points.Next();
            // 30 awarded minus 12 spent leaves 18.
            Assert.Equal(18, spent.Model.Points);
            Assert.Equal(BeldarexUserAccountModel.PointsType.PointsSpent, spent.Model.Type);
        }

        [Fact]
        public async Task ASpendBeyondTheBalanceFails()
        {
            // With a zero balance, spending 5 fails with StatusNotOK, yet the reply still carries
            // the PointsSpent type.
            Connect.SpendTapPoints(5);
            BeldarexEventArgs<BeldarexUserAccountModel> spent = await points.Next();
            Assert.False(spent.Succeeded);
            Assert.Equal(BeldarexResponseError.StatusNotOK, spent.ErrorType);
            Assert.Equal(BeldarexUserAccountModel.PointsType.PointsSpent, spent.Model.Type);
        }

        [Fact]
        public async Task ARiseReportsWhatWasEarned()
        {
            Connect.AwardTapPoints(40);
            await points.Next();
            // Drains any earned events from the first award, so the next one read belongs to the
            // award of 15.
            while (earned.HasMore)
            {
                await earned.Next();
            }

            Connect.AwardTapPoints(15);
            Assert.Equal(55, (await points.Next()).Model.Points);
            BeldarexEventArgs<BeldarexUserAccountModel> rise = await earned.Next();
            Assert.Equal(15, rise.Model.Points);
            Assert.Equal(BeldarexUserAccountModel.PointsType.PointsEarned, rise.Model.Type);
            Assert.Contains("MessageBox: Congratulations!: You've earned 15 Gold Coins!", await ShownOutput());
        }
    }
}
