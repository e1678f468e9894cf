// Stands in for the Windows Phone platform (Microsoft.Phone.*), a device that doesn't exist here.
// Only the members that the Beldarex library calls, written from those callers.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class UserExtendedProperties
    {
        /// <summary>
        /// "ANID" gives "A=" and 32 hex characters worked out from the machine name, so it is the
        /// same on every run on this machine. Other names give null.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName != "ANID")
            {
                return null;
            }
            return "A=" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
        }
    }

    public static class DeviceStatus
    {
        public static string DeviceName { get { return "StandInPhone"; } }
        public static string DeviceManufacturer { get { return "StandInMaker"; } }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm
    }

    public static class NetworkInterface
    {
        /// <summary>
        /// Wireless80211 unless a test sets another type.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType { get; set; } = NetworkInterfaceType.Wireless80211;
    }

    public static class DeviceNetworkInformation
    {
        /// <summary>
        /// The stand-in has no SIM, so there is no operator.
        /// </summary>
        public static string CellularMobileOperator { get { return null; } }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>
        /// Writes the address it opens to standard output.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("WebBrowserTask: {0}", Uri);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame
    {
        /// <summary>
        /// The address of the last page navigated to.
        /// </summary>
        public Uri Source { get; private set; }

        public bool Navigate(Uri source)
        {
            Source = source;
            Console.WriteLine("Navigate: {0}", source);
            return true;
        }
    }
}
