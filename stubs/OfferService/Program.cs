// Stands in for the Beldarex offer web service, an ad service that can't be had here.
// Usage: OfferService PORT, then point BELDAREX_SERVICE_URL at the address it prints.
using System;
using System.Threading;

namespace OfferService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            OfferServer server = new OfferServer(int.Parse(args[0]));
            Console.WriteLine("Offer service stand-in listening on {0}", server.BaseURL);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
