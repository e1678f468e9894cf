/*
 * Requests a banner ad of a chosen size and fills a banner model from the XML reply. GetBannerAd
 * settles the size to send, builds the parameters and passes the requested size as tag data. The
 * completion handler checks for the ClickURL and Image elements, decodes the image from base64 and
 * raises the event whether or not it succeeded.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Beldarex.Models;

namespace Beldarex.Controllers
{
    internal class BeldarexBannerAdController : BeldarexController<BeldarexBannerAdModel>
    {
        /// <summary>
        /// Holds the size actually sent in the "size" parameter, and it persists between calls on
        /// the same controller.
        /// </summary>
        internal BeldarexConnect.TJC_AD_BANNERSIZE CurrentAdSize { get; set; }

        internal BeldarexBannerAdController ()
        {
        }

        internal void GetBannerAd (BeldarexConnect.TJC_AD_BANNERSIZE adSize)
        {
            this.GetBannerAd (adSize, null);
        }

        internal void GetBannerAd (BeldarexConnect.TJC_AD_BANNERSIZE adSize, string currencyID)
        {
            // Asking for 320x50 while 320x50 is already current switches the sent size to 768x90.
            // Asking for 320x50 while another size is current leaves that size in place, and any
            // other size is taken as given.
            if (adSize == BeldarexConnect.TJC_AD_BANNERSIZE.SIZE_320X50 &&
                this.CurrentAdSize == BeldarexConnect.TJC_AD_BANNERSIZE.SIZE_320X50)
            {
                this.CurrentAdSize = BeldarexConnect.TJC_AD_BANNERSIZE.SIZE_768X90;
            }
            if (adSize != BeldarexConnect.TJC_AD_BANNERSIZE.SIZE_320X50)
            {
                this.CurrentAdSize = adSize;              
            }        
            
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            dictionary ["size"] = this.CurrentAdSize.ToString ();
            
            if (!string.IsNullOrEmpty (currencyID))
            {
                dictionary ["currency_id"] = currencyID;
            }
            
            // The tag is the requested size, not CurrentAdSize, so Model.Size can differ from the
            // size sent: a second 320x50 request sends SIZE_768X90 but reports SIZE_320X50.
            this.LaunchCoreRequest (dictionary, "display_ad", adSize);
        }

        protected internal override void OnBeldarexRequestCompleted (object sender, BeldarexEventArgs<BeldarexBannerAdModel> eventArgs, XElement returnObject, object tagData)
        {
            XElement adClickUrlElement = returnObject != null ? returnObject.Element ("ClickURL") : null;
            // Checks run in order and only while Succeeded is true. The first missing element
            // decides the error message, and an earlier failure is left untouched.
            if (adClickUrlElement == null && eventArgs.Succeeded)
            {
                eventArgs.ErrorType = BeldarexResponseError.StatusNotOK;
                eventArgs.ErrorMessage = string.Format ("No click url returned for BeldarexBannerAdRequest");
                eventArgs.Succeeded = false;
            }

            XElement adImageDataElement = returnObject != null ? returnObject.Element ("Image") : null;
            if (adImageDataElement == null && eventArgs.Succeeded)
            {
                eventArgs.ErrorType = BeldarexResponseError.StatusNotOK;
                eventArgs.ErrorMessage = string.Format ("No image data returned for BeldarexBannerAdRequest");
                eventArgs.Succeeded = false;
            }
            
            if (eventArgs.Succeeded)
            {
                // Line breaks are removed before decoding. Text that is still not valid base64
                // makes Convert.FromBase64String throw before the event is raised.
                string encodeString = adImageDataElement.Value.Replace ("\n", string.Empty);

                eventArgs.Model.Size = tagData.ToString ();
                eventArgs.Model.ClickURL = adClickUrlElement.Value;
                eventArgs.Model.ImageData = Convert.FromBase64String (encodeString);      
            }
            
            this.TriggerEvent (sender, eventArgs);
        }
    }
}
