/*
 * Singleton entry point of the offers library: it reads device, app and network facts once at
 * construction, then hands each public request to a controller object and forwards each public
 * event's subscriptions to that controller's handler. RequestBeldarexConnect must come first,
 * since it stores the app id and secret key that GenericParameters puts into every parameter set
 * and into the SHA-256 verifier. The connect controller is built in the constructor; the others
 * are built lazily on first use by a property or event. Network address changes re-read the
 * connection type on a pool thread and raise a private event that turns video offers on for
 * Ethernet or Wi-Fi and off otherwise. Page-showing calls navigate the app's root frame to pages
 * in the library's Views folder.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using NetworkInterfaceType = Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType;
using Beldarex.Controllers;
using Beldarex.Models;
using System.Collections.Generic;
using System.ComponentModel;
namespace Beldarex
{
    public sealed partial class BeldarexConnect
    {
        #region Public Enums
        /// <summary>
        /// Banner sizes; each member's Description attribute gives its pixel size as text, and
        /// SIZE_NONE is the size GetBannerAdWithCurrencyID(string) passes on.
        /// </summary>
        public enum TJC_AD_BANNERSIZE
        {
            [Description("None")]
            SIZE_NONE = 0,
            [Description("320X50")]
            SIZE_320X50 = 1,
            [Description("640X100")]
            SIZE_640X100 = 2,
            [Description("768X90")]
            SIZE_768X90 = 3
        };
        #endregion

        #region Internal Const Variables
        internal const string TJC_CONNECT_SUCCESS = "TJC_Connect_Success";
        internal const string TJC_CONNECT_FAILED = "TJC_Connect_Failed";

        internal const string TJC_SERVICE_URL = "https://ws.offerservice.example/";
        internal const string TJC_SERVICE_URL_ALTERNATE = "https://ws1.offerservice.example/";
        internal const string TJC_BELDAREX_HOST_NAME = "ws.offerservice.example";
        internal const string TJC_BELDAREX_ALT_HOST_NAME = "ws1.offerservice.example";
        internal const string TJC_LINKSHARE_HOST_NAME = "click.linksynergy.com";

        /// <summary>
        /// Keys of the dictionary built by GenericParameters; the values for the device and carrier
        /// keys come from the fields filled once in InitGenericParameters.
        /// </summary>
        internal const string TJC_UDID = "udid";
        internal const string TJC_DEVICE_NAME = "device_name";
        internal const string TJC_DEVICE_MANUFACTURER = "device_manufacturer";
        internal const string TJC_DEVICE_PLATFORM_NAME = "device_type";
        internal const string TJC_DEVICE_OS_VERSION_NAME = "os_version";
        internal const string TJC_DEVICE_COUNTRY_CODE = "country_code";
        internal const string TJC_DEVICE_LANGUAGE = "language_code";
        internal const string TJC_APP_ID_NAME = "app_id";
        internal const string TJC_APP_VERSION_NAME = "app_version";
        internal const string TJC_CONNECT_LIBRARY_VERSION_NAME = "library_version";
        internal const string TJC_CARRIER_NAME = "carrier_name";
        internal const string TJC_CONNECTION_TYPE = "connection_type";
        /// <summary>
        /// Sent as the library_version value; the app's own version comes from the entry assembly
        /// instead.
        /// </summary>
        internal const string TJC_LIBRARY_VERSION_NUMBER = "2.0.0";
        internal const string TJC_VERIFIER = "verifier";
        internal const string TJC_TIMESTAMP = "timestamp";
        internal const string TJC_GUID = "guid";
		internal const string TJC_CURRENCY_MULTIPLIER = "display_multiplier";

        internal const string TJC_URL_PARAM_CONNECT = "connect";

        /// <summary>
        /// Fallback value for device model, manufacturer, platform, OS version, carrier and country
        /// when they cannot be read or are empty.
        /// </summary>
        internal const string TJC_UNKNOWN = "unkown";

        internal const int TJC_REQUEST_TIME_OUT = 35;
        internal const int UI_GAP = 10;

        internal const string TJC_SAVE_FILE = "TJC_SAVE_FILE";

        internal const string TJC_URL_PARAM_USER_ID = "publisher_user_id";
        internal const string TJC_URL_PARAM_AD_BANNER = "display_ad";
        internal const string TJC_URL_PARAM_CURRENCY_ID = "currency_id";
        internal const string TJC_URL_PARAM_SELECTOR_ID = "currency_selector";
        internal const string TJC_URL_PARAM_SPEND_TAP_POINTS = "points/spend";
        internal const string TJC_URL_PARAM_AWARD_TAP_POINTS = "points/award";
        internal const string TJC_URL_PARAM_TAP_POINTS = "tap_points";
        internal const string TJC_URL_PARAM_VG_ITEMS_USER = "get_vg_store_items/user_account";

        internal const string TJC_FEATURED_FULLSCREEN_URL_NAME = "get_offers/fullscreenad";
        internal const string TJC_FEATURED_URL_NAME = "get_offers/featured";
        internal const string TJC_FEATURED_URL_DISMISS = "dismiss";
        internal const string TJC_FEATURED_URL_SHOWOFFERS = "showOffers";

        internal const string TJC_WEB_OFFERS_URL_NAME = "get_offers/webpage";

        internal const string TJC_URL_PARAM_BANNER_AD_SIZE = "size";

        internal const int TJC_FEATURED_APP_DEFAULT_MAX_DISPLAY_COUNT = 4;
        public const int TJC_FEATURED_COUNT_INF = -1;

        internal const string TJC_VIDEO_AD_GET_API = "videos";
        internal const string TJC_VIDEO_CLICK_PROTOCOL = "http://video.offerservice.example/video?";
        internal const string TJC_VIDEO_CLICK_ID = "video_id=";
        internal const string TJC_VIDEO_CLICK_URL = "click_url=";
        internal const string TJC_VIDEO_CLICK_CURRENCY_AMOUNT = "amount=";
        internal const string TJC_VIDEO_CLICK_CURRENCY_NAME = "currency_name=";
        internal const string TJC_VIDEO_ALL_URL_PARAM = "all_videos=true";
        #endregion
        #region Private Member Variables
        /// <summary>
        /// Created once, before Instance is first read, so the constructor's device reading and
        /// network hookup have already run for every caller.
        /// </summary>
        private readonly static BeldarexConnect instance = new BeldarexConnect();
        private string deviceModel;
        private string deviceManufacturer;
        private string devicePlatform;
        private string deviceOSVer;
        private string deviceCountry;
        private string deviceLanguage;
        private string deviceCarrierName;
        private string deviceAppVer;
		/// <summary>
		/// Sent as display_multiplier; starts at 1 and changes only through SetCurrencyMultiplier.
		/// </summary>
		private float currencyMultiplier;

        private BeldarexConnectController connectController;
        private BeldarexBannerAdController bannerAdController;
        private BeldarexFeaturedAppController featuredAppController;
        private BeldarexOffersController offersController;
        private BeldarexUserAccountController userAccountController;
        private BeldarexVideoOffersController videoOffersController;
        /// <summary>
        /// Unix epoch in UTC, the base for CurrentTimeMillis.
        /// </summary>
        private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        #endregion

        #region Internal/Private Events
        /// <summary>
        /// Raised from a pool thread after every network type read, whether or not the type
        /// changed; ConstructOffers attaches NetworkInterfaceTypeChanged to it.
        /// </summary>
        private event EventHandler BeldarexNetworkInterfaceTypeChanged;
        #endregion

        #region Public Events
        /// <summary>
        /// Subscriptions go straight to the connect controller, which the constructor always
        /// creates, so a handler can be added before RequestBeldarexConnect.
        /// </summary>
        public event EventHandler<BeldarexEventArgs<BeldarexURLModel>> BeldarexConnectCompleted
        {
            add { connectController.BeldarexEventHandler += value; }
            remove { connectController.BeldarexEventHandler -= value; }
        }
#endregion

        #region Public Properties
        public static BeldarexConnect Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Null until RequestBeldarexConnect stores it lowercased; GenericParameters and both
        /// verifier hashes read it.
        /// </summary>
        public string AppID { get; private set; }
        public string SecretKey { get; private set; }
        /// <summary>
        /// Starts equal to DeviceId and changes only through SetUserID.
        /// </summary>
        public string UserID { get; private set; }
        internal string DeviceId { get; private set; }
        internal bool HasNetworkConnection { get; private set; }
        internal NetworkInterfaceType CurrentNetworkType { get; private set; }
        /// <summary>
        /// Milliseconds since the Unix epoch in UTC; GenericParameters divides by 1000 to send
        /// whole seconds.
        /// </summary>
        public static long CurrentTimeMillis
        {
            get { return (long)((DateTime.UtcNow - Jan1st1970).TotalMilliseconds); }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Ordered from quietest to most verbose; the Log overloads take one of these.
        /// </summary>
        internal enum LogLevel
        {
            Silent,
            Fatal,
            Exception,
            NonFatalError,
            Debug,
            Verbose,
            All
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Runs once through the static instance field; InitGenericParameters reads the device
        /// facts only here, so later changes to locale or carrier are not reflected in the
        /// parameters.
        /// </summary>
        private BeldarexConnect()
        {
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            connectController = new BeldarexConnectController();
            InitGenericParameters();
            ConstructOffers();
        }
        #endregion

        #region Private Methods
        internal void TryShowConnectionErrorMessage(object sender)
        {
            ShowConnectionErrorMessage(sender);
        }

        internal void AddressChangedCallback(object sender, System.EventArgs e)
        {
            CheckCurrentNetworkType();
        }

        /// <summary>
        /// appID must not be null because it is lowercased. HasNetworkConnection is set before the
        /// connect controller starts, while the interface type is read on a pool thread and may be
        /// stored only afterwards.
        /// </summary>
        public void RequestBeldarexConnect(string appID, string secretKey)
        {
            AppID = appID.ToLower();
            SecretKey = secretKey;
            CheckCurrentNetworkType();
            connectController.RequestBeldarexConnect();
        }

        /// <summary>
        /// HasNetworkConnection is set right away, but CurrentNetworkType is set later on a pool
        /// thread, so it can still hold the previous value when this returns; handlers of the
        /// private event also run on that pool thread, not the UI thread.
        /// </summary>
        private void CheckCurrentNetworkType()
        {
            HasNetworkConnection = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            ThreadPool.QueueUserWorkItem(o =>
            {
                CurrentNetworkType = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType;
                // Notify everyone in case we need a Video Offer refetch
                if (BeldarexNetworkInterfaceTypeChanged != null)
                {
                    BeldarexNetworkInterfaceTypeChanged(this, EventArgs.Empty);
                }
            });
        }

        public void RequestActionComplete(string actionID)
        {
            connectController.RequestActionComplete(actionID);
        }

        /// <summary>
        /// The ANID user property, when present, gives DeviceId as the 32 characters starting at
        /// index 2, lowercased; without it a fixed string is used. UserID starts equal to DeviceId.
        /// </summary>
        private void InitGenericParameters()
        {
            currencyMultiplier = 1.0f;
            string anid = UserExtendedProperties.GetValue("ANID") as string;
            if (!string.IsNullOrEmpty(anid))
            {
                DeviceId = anid.Substring(2, 32).ToLower();
            }
            else
            {
                DeviceId = "notarealanidbutitworks";
            }
            UserID = DeviceId;
            AssemblyName assemblyName = new AssemblyName(Assembly.GetEntryAssembly().FullName);
            System.OperatingSystem os = null;
            // Reading OSVersion can throw InvalidOperationException; it is swallowed, and platform
            // and OS version then fall back to TJC_UNKNOWN.
            try
            {
                os = Environment.OSVersion;
            }
            catch (InvalidOperationException)
            {
            }
            Version ver = null;
            if (os != null)
            {
                ver = os.Version;
            }
            deviceModel = DeviceStatus.DeviceName;
            if (string.IsNullOrEmpty(deviceModel))
            {
                deviceModel = TJC_UNKNOWN;
            }
            deviceManufacturer = DeviceStatus.DeviceManufacturer;
            if (string.IsNullOrEmpty(deviceManufacturer))
            {
                deviceManufacturer = TJC_UNKNOWN;
            }
			if (os != null)
			{
				devicePlatform = os.Platform.ToString();
			}
			else
			{
				devicePlatform = TJC_UNKNOWN;
			}
            if (ver != null)
            {
                deviceOSVer = ver.ToString();
            }
            else
            {
                deviceOSVer = TJC_UNKNOWN;
            }
            deviceCarrierName = DeviceNetworkInformation.CellularMobileOperator;
            if(string.IsNullOrWhiteSpace(deviceCarrierName))
            {
                deviceCarrierName = TJC_UNKNOWN;
            }
            // Country is the text after the last dash of the UI culture name: en-US gives US,
            // zh-Hans-CN gives CN, and a name with no dash such as fr gives TJC_UNKNOWN.
            System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            string locale = ci.Name;
            if (!string.IsNullOrWhiteSpace(locale) && locale.LastIndexOf("-") > -1)
            {
                deviceCountry = locale.Substring((locale.LastIndexOf("-") + 1));
            }
            else
            {
                deviceCountry = TJC_UNKNOWN;
            }
            // Language has no fallback; for en-US it is en.
            deviceLanguage = ci.TwoLetterISOLanguageName;
            // The version is that of the entry assembly, the host app, not this library.
            deviceAppVer = assemblyName.Version.ToString();
        }

        /// <summary>
        /// Builds a new dictionary on each call. A missing AppID only writes a console warning; the
        /// dictionary is still built with a null app_id, and the verifier is hashed with an empty
        /// app id in its place, since string.Format writes null as empty.
        /// </summary>
        internal Dictionary<string, string> GenericParameters()
        {
            if (AppID == null)
            {
                Console.WriteLine("RequestBeldarexConnect() must be called before any other Beldarex methods!");
            }
            Dictionary<string, string> genParams = new Dictionary<string, string>();
            genParams.Add(TJC_UDID, DeviceId);
            genParams.Add(TJC_DEVICE_NAME, deviceModel);
            genParams.Add(TJC_DEVICE_MANUFACTURER, deviceManufacturer);
            genParams.Add(TJC_DEVICE_PLATFORM_NAME, devicePlatform);
            genParams.Add(TJC_DEVICE_OS_VERSION_NAME, deviceOSVer);
            genParams.Add(TJC_DEVICE_COUNTRY_CODE, deviceCountry);
            genParams.Add(TJC_DEVICE_LANGUAGE, deviceLanguage);
            
            genParams.Add(TJC_APP_ID_NAME, AppID);
            genParams.Add(TJC_APP_VERSION_NAME, deviceAppVer);//Not the library version, but the developer's app version.
            genParams.Add(TJC_CONNECT_LIBRARY_VERSION_NAME, TJC_LIBRARY_VERSION_NUMBER);
            
            genParams.Add(TJC_CARRIER_NAME, deviceCarrierName);
            // Sends the enum name of whatever the last pool-thread read stored.
            genParams.Add(TJC_CONNECTION_TYPE, CurrentNetworkType.ToString());
            
			// Formats the float and appends f, so the default 1.0 becomes 1f and 1.5 becomes 1.5f;
			// the number uses the current culture's decimal separator.
			genParams.Add(TJC_CURRENCY_MULTIPLIER, string.Format("{0}f", currencyMultiplier));

            // Whole seconds; the same string goes into the verifier, so timestamp and verifier
            // always agree.
            string ts = string.Format("{0}", BeldarexConnect.CurrentTimeMillis / 1000);
            genParams.Add(TJC_TIMESTAMP, ts);
            genParams.Add(TJC_VERIFIER, TJCSHA256CommonParamsWithTimeStamp(ts));
            return genParams;
        }

        /// <summary>
        /// Same parameters without timestamp and verifier, the two values that change with the
        /// clock.
        /// </summary>
        public Dictionary<string, string> DebugGenericParameters()
        {
            Dictionary<string, string> dict = GenericParameters();
            dict.Remove(TJC_TIMESTAMP);
            dict.Remove(TJC_VERIFIER);
            return dict;
        }

        /// <summary>
        /// Hashes app id, device id, timestamp and secret key joined by colons: AppID abc, DeviceId
        /// d1 and timestamp 1000 hash the text abc:d1:1000: followed by the key.
        /// </summary>
        private static string TJCSHA256CommonParamsWithTimeStamp(string timestamp)
        {
            return SHA256(string.Format("{0}:{1}:{2}:{3}", Instance.AppID, Instance.DeviceId, timestamp, Instance.SecretKey));
        }

        /// <summary>
        /// Variant for point requests: points and guid follow the key in that order, giving
        /// appid:deviceid:timestamp:key:points:guid.
        /// </summary>
        internal static string TJCSHA256CommonParamsWithTimeStamp(string timestamp, string points, string guid)
        {
			return SHA256(string.Format("{0}:{1}:{2}:{3}:{4}:{5}", Instance.AppID, Instance.DeviceId, timestamp, Instance.SecretKey, points, guid));
        }

        /// <summary>
        /// Encodes the text as ISO-8859-1, hashes it with SHA-256 and returns the 32 bytes as 64
        /// lowercase hex digits, with the dashes from BitConverter removed.
        /// </summary>
        private static string SHA256(string text)
        {
            SHA256 mgr = new SHA256Managed();
            Encoding enc = Encoding.GetEncoding("ISO-8859-1");
            byte[] hash = mgr.ComputeHash(enc.GetBytes(text));
            string hashString = BitConverter.ToString(hash);
            return hashString.Replace("-", string.Empty).ToLower();
        }

        /// <summary>
        /// Conditional on DEBUG, so in other builds the calls, including their argument
        /// expressions, are dropped.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(string msg, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        internal static void Log(LogLevel level, string msg, params object[] args)
        {
        }
        #endregion
        #region Offers Methods and Events
        /// <summary>
        /// Reading UserAccountController creates that controller if needed, so handlers can be
        /// added before any points call.
        /// </summary>
        public event EventHandler<BeldarexEventArgs<BeldarexUserAccountModel>> BeldarexPointsRequestCompleted
        {
            add { UserAccountController.BeldarexEventHandler += value; }
            remove { UserAccountController.BeldarexEventHandler -= value; }
        }

        public event EventHandler<BeldarexEventArgs<BeldarexUserAccountModel>> BeldarexPointsEarnedRequestCompleted
        {
            // Forwards to BeldarexUserAccountManager.Instance, not to UserAccountController, so
            // these handlers are separate from those of BeldarexPointsRequestCompleted.
            add { BeldarexUserAccountManager.Instance.BeldarexEventHandler += value; }
            remove { BeldarexUserAccountManager.Instance.BeldarexEventHandler -= value; }
        }

		public event EventHandler<BeldarexEventArgs<BeldarexURLModel>> BeldarexOfferRequestCompleted
		{
			add { OffersController.BeldarexEventHandler += value; }
			remove { OffersController.BeldarexEventHandler -= value; }
		}
		
		public event EventHandler<BeldarexEventArgs<BeldarexBannerAdModel>> BeldarexBannerAdRequestCompleted
		{
			add { BannerAdController.BeldarexEventHandler += value; }
			remove { BannerAdController.BeldarexEventHandler -= value; }
		}
		
        public event EventHandler<BeldarexEventArgs<BeldarexFeaturedAppModel>> BeldarexFeaturedAppRequestCompleted
        {
            add { FeaturedAppController.BeldarexEventHandler += value; }
            remove { FeaturedAppController.BeldarexEventHandler -= value; }
        }

        /// <summary>
        /// Opens the URL in the phone browser; a relative or malformed URL, or a failing Show, is
        /// caught and only logged, so the caller gets no error.
        /// </summary>
        public void LaunchWebBrowserTask(string url)
        {
            try
            {
                WebBrowserTask wbt = new WebBrowserTask();
                wbt.Uri = new Uri(url, UriKind.Absolute);
                wbt.Show();
            }
            catch(Exception e)
            {
                Log(LogLevel.Verbose, "WebBrowserTask Call Failed: {0}\n{1}", e.Message, e.StackTrace);
            }
        }

		public void GetTapPoints()
        {
            UserAccountController.GetTapPoints();
        }

        public void AwardTapPoints(int amount)
        {
            UserAccountController.AwardTapPoints(amount);
        }

        public void SpendTapPoints(int amount)
        {
            UserAccountController.SpendTapPoints(amount);
        }

        /// <summary>
        /// Uses the banner controller's current size.
        /// </summary>
        public void GetBannerAd()
        {
            GetBannerAd(BannerAdController.CurrentAdSize);
        }

        public void GetBannerAd(TJC_AD_BANNERSIZE adSize)
        {
            GetBannerAdWithCurrencyID(adSize, null);
        }

        public void GetBannerAdWithCurrencyID(string currencyID)
        {
            GetBannerAdWithCurrencyID(TJC_AD_BANNERSIZE.SIZE_NONE, currencyID);
        }

        /// <summary>
        /// A null or empty currency id picks the controller overload that takes no currency.
        /// </summary>
        public void GetBannerAdWithCurrencyID(TJC_AD_BANNERSIZE adSize, string currencyID)
        {
            if (string.IsNullOrEmpty(currencyID))
            {
                BannerAdController.GetBannerAd(adSize);
            }
            else
            {
                BannerAdController.GetBannerAd(adSize, currencyID);
            }
        }

        public void GetFeaturedApp()
        {
            FeaturedAppController.GetFeaturedApp();
        }

        public void GetFeaturedAppWithCurrencyID(string currencyID)
        {
            FeaturedAppController.GetFeaturedAppWithCurrencyID(currencyID);
        }

        public void SetFeaturedAppDisplayCount(int displayCount)
        {
            FeaturedAppController.SetFeaturedAppDisplayCount(displayCount);
        }

        /// <summary>
        /// The controller calls back with the cached featured app, and ShowFeaturedAppAction opens
        /// the full-screen page for it.
        /// </summary>
        public void ShowFeaturedApp()
        {
            FeaturedAppController.ShowFeaturedApp(new Action<BeldarexFeaturedAppModel>(ShowFeaturedAppAction));
        }

        public void ShowMessage(string message, string caption, MessageBoxButton buttons, Action<MessageBoxResult> action)
        {
            BeldarexMessageBoxManager.ShowMessage(message, caption, buttons, action);
        }

        /// <summary>
        /// The sender is ignored; the box has a single OK button and no callback.
        /// </summary>
        private void ShowConnectionErrorMessage(object sender)
        {
            ShowMessage("Please re-connect to the network and retry", "Connection Failure", MessageBoxButton.OK, null);
        }

        public void SetUserID(string userID)
        {
            UserID = userID;
        }
		
		/// <summary>
		/// Static, but sets the singleton's value, which every later GenericParameters call sends.
		/// </summary>
		public static void SetCurrencyMultiplier(float mult)
		{
			Instance.currencyMultiplier = mult;
 		}
 		
		public static float GetCurrencyMultiplier()
		{
			return Instance.currencyMultiplier;
		}

        /// <summary>
        /// Created on first read and reused afterwards, so events and requests share one controller
        /// object.
        /// </summary>
        private BeldarexBannerAdController BannerAdController
        {
            get
            {
                if (bannerAdController == null)
                {
                    bannerAdController = new BeldarexBannerAdController();
                }
                return bannerAdController;
            }
        }

        /// <summary>
        /// InitializeFeaturedAppController runs once, right after the controller is created.
        /// </summary>
        private BeldarexFeaturedAppController FeaturedAppController
        {
            get
            {
                if (featuredAppController == null)
                {
                    featuredAppController = new BeldarexFeaturedAppController();
                    InitializeFeaturedAppController();
                }

                return featuredAppController;
            }
        }

        private BeldarexOffersController OffersController
        {
            get
            {
                if (offersController == null)
                {
                    offersController = new BeldarexOffersController();
                }
                return offersController;
            }
        }

        private BeldarexUserAccountController UserAccountController
        {
            get
            {
                if (userAccountController == null)
                {
                    userAccountController = new BeldarexUserAccountController();
                }
                return userAccountController;
            }
        }
        #endregion

        #region Video Offers

        /// <summary>
        /// Created on first read, which may happen in the network-type handler on a pool thread;
        /// InitializeVideoOffersController runs once right after creation.
        /// </summary>
        internal BeldarexVideoOffersController VideoOffersController
        {
            get
            {
                if (videoOffersController == null)
                {
                    videoOffersController = new BeldarexVideoOffersController();
                    InitializeVideoOffersController();
                }

                return videoOffersController;
            }
        }
        #endregion

        #region Private Methods for init Features

        #region Offers Controllers
        private void ConstructOffers()
        {
            BeldarexNetworkInterfaceTypeChanged += new EventHandler(NetworkInterfaceTypeChanged);
        }

        private void InitializeFeaturedAppController()
        {
            // Nothing to do here yet
        }

        /// <summary>
        /// The ad URL is escaped with EscapeDataString so its own ? and &amp; characters stay
        /// inside the url query value of the page address.
        /// </summary>
        private void ShowFeaturedAppAction(BeldarexFeaturedAppModel cachedFeaturedApp)
        {
            NavigateToPage(string.Format("BeldarexFeaturedAppPage.xaml?url={0}", Uri.EscapeDataString(cachedFeaturedApp.FullScreenAdURL)));
        }

        #endregion

        #region Video Controllers
        private void InitializeVideoOffersController()
        {
            // Nothing to do here yet...
        }

        /// <summary>
        /// Runs on the pool thread after each network type read. Ethernet or Wi-Fi requests video
        /// offers and then enables them, so each such read fetches offers again; any other type
        /// only disables them.
        /// </summary>
        private void NetworkInterfaceTypeChanged(object sender, EventArgs e)
        {
            NetworkInterfaceType networkInterfaceType = CurrentNetworkType;
            // Since networkInterfaceType is not a flag enum, this must be checked this way. :(
            if (networkInterfaceType == NetworkInterfaceType.Ethernet || networkInterfaceType == NetworkInterfaceType.Wireless80211)
            {
                GetAvailableVideoOffers();
                VideoOffersController.VideoOffersEnabled = true;
            }
            else
            {
                VideoOffersController.VideoOffersEnabled = false;
            }
        }
        #endregion
#endregion

        #region Internal Methods
#region Offers Methods
        internal void GetAvailableVideoOffers()
        {
            VideoOffersController.RequestVideoOffers();
        }

        /// <summary>
        /// Opens the marketplace page with no query.
        /// </summary>
        public void ShowOffers()
        {
            NavigateToPage("BeldarexMarketplacePage.xaml");
        }

        /// <summary>
        /// For currency id abc with the selector enabled this gives
        /// BeldarexMarketplacePage.xaml?currency_id=abc&amp;currency_selector=true; the id is
        /// inserted as given.
        /// </summary>
        public void ShowOffersWithCurrencyID(string currencyID, bool enableCurrencySelector)
        {
            NavigateToPage(string.Format("BeldarexMarketplacePage.xaml?currency_id={0}&currency_selector={1}", currencyID, enableCurrencySelector.ToString().ToLower()));
        }

        /// <summary>
        /// Opens a page of this library's Views folder in the app's frame. The page string may
        /// carry a query.
        /// </summary>
        internal void NavigateToPage(string page)
        {
            ((PhoneApplicationFrame)Application.Current.RootVisual).Navigate(new Uri("/Beldarex;component/Views/" + page, UriKind.Relative));
        }

        /// <summary>
        /// Unlike ShowOffers, this goes through the offers controller instead of navigating
        /// directly.
        /// </summary>
        internal void RequestShowOffers()
        {
            OffersController.ShowOffers();
        }

        internal void RequestShowOffersWithCurrencyID(string currencyID, bool enableCurrencySelector)
        {
            OffersController.ShowOffersWithCurrencyID(currencyID, enableCurrencySelector);
        }

       /// <summary>
       /// Looks the ad up in the video controller, creating that controller if none exists yet.
       /// </summary>
       public BeldarexVideoAdModel GetVideoAdByOfferID(string offerID)
        {
            return VideoOffersController.GetVideoAdByOfferID(offerID);
        }

        internal void RecordVideoClick(string offerid, string currencyName, int currencyAmount, string clickUrl)
        {
            VideoOffersController.RecordVideoClickWithURL(offerid, currencyName, currencyAmount, clickUrl);
        }

        internal void RequestVideoCompleteWithOfferID(string offerId)
        {
            VideoOffersController.RequestVideoCompleteWithOfferID(offerId);
        }

        #endregion
#endregion
    }
}
