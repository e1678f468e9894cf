/*
 * Checks the request parameters the library builds, how completion of a connect or an action is
 * reported, and the refusal of an overlapping request. Each test runs after the base class's own
 * connect, and results arrive through Recorders on the library's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Beldarex.Models;
using Microsoft.Phone.Info;
using Xunit;

namespace Beldarex.Tests
{
    public class ConnectTests : BeldarexTest
    {
        [Fact]
        public async Task RequestParametersCarryTheDeviceAndAVerifierOfTheSecret()
        {
            await Connected("MyApp", "s\u00e9cret");
            BeldarexConnect.SetCurrencyMultiplier(1.5f);
            try
            {
                Dictionary<string, string> parameters = Connect.GenericParameters();
                // Strips the "A=" prefix from the stubbed ANID and lowercases its 32 hex digits.
                string udid = ((string)UserExtendedProperties.GetValue("ANID")).Substring(2, 32).ToLower();
                // The expected verifier is SHA-256 over "appid:udid:timestamp:secret", with the
                // app ID lowercased. The text is encoded as Latin-1, where é is one byte rather
                // than UTF-8's two, and the timestamp comes from the same parameter set.
                byte[] hash = SHA256.HashData(Encoding.Latin1.GetBytes(string.Format("myapp:{0}:{1}:s\u00e9cret", udid, parameters["timestamp"])));
                Assert.Equal(Convert.ToHexString(hash).ToLower(), parameters["verifier"]);
                Assert.Equal(udid, parameters["udid"]);
                Assert.Equal("myapp", parameters["app_id"]);
                // The multiplier 1.5 is expected to be written with a trailing f, as "1.5f".
                Assert.Equal("1.5f", parameters["display_multiplier"]);
                Assert.Equal(Assembly.GetEntryAssembly().GetName().Version.ToString(), parameters["app_version"]);

                Dictionary<string, string> debug = Connect.DebugGenericParameters();
                // Debug parameters leave out the time-bound timestamp and verifier.
                Assert.False(debug.ContainsKey("timestamp") || debug.ContainsKey("verifier"));
                Assert.Equal(DeviceStatus.DeviceManufacturer, debug["device_manufacturer"]);
            }
            finally
            {
                // The multiplier is static and would otherwise carry into later tests.
                BeldarexConnect.SetCurrencyMultiplier(1.0f);
            }
        }

        [Fact]
        public async Task ConnectAndActionCompleteAreReported()
        {
            Assert.True((await Connected("StandIn-App", "secret")).Succeeded);

            Recorder<BeldarexURLModel> connected = new Recorder<BeldarexURLModel>();
            Connect.BeldarexConnectCompleted += connected.Record;
            // Action completion is reported through the connect event, with the action ID sent as
            // app_id.
            Connect.RequestActionComplete("action-7");
            BeldarexEventArgs<BeldarexURLModel> action = await connected.Next();
            Assert.True(action.Succeeded);
            Assert.StartsWith(Service.BaseURL + "connect?", action.Model.URL);
            Assert.Contains("app_id=action-7", action.Model.URL);
        }

        [Fact]
        public async Task ASecondRequestWhileTheFirstRunsIsRefused()
        {
            Recorder<BeldarexUserAccountModel> points = new Recorder<BeldarexUserAccountModel>();
            Connect.BeldarexPointsRequestCompleted += points.Record;

            // The second call comes while the first is still running.
            Connect.GetTapPoints();
            Connect.GetTapPoints();

            // The refusal arrives before the first request's answer and carries RequestTimeOut as
            // its error type.
            BeldarexEventArgs<BeldarexUserAccountModel> refused = await points.Next();
            Assert.False(refused.Succeeded);
            Assert.Equal(BeldarexResponseError.RequestTimeOut, refused.ErrorType);
            Assert.Contains("previous request", refused.ErrorMessage);
            Assert.True((await points.Next()).Succeeded);
        }
    }
}
