/*
 * Fetches the list of video offers and records clicks and completions for them, telling replies
 * apart by the tag data of each request. A null tag marks the list request, whose reply replaces
 * the cached offers. False marks a click, whose "OK" reply sets a flag, and true marks a
 * completion, whose reply is ignored. RequestVideoCompleteWithOfferID sends only after a
 * successful click. The handler never raises the controller event, so callers read results through
 * GetVideoAdByOfferID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Beldarex.Models;

namespace Beldarex.Controllers
{
    internal class BeldarexVideoOffersController : BeldarexController<BeldarexVideoAdModel>
    {
        public bool VideoOffersEnabled { get; set; }
        
        /// <summary>
        /// Guards the swap of the offers map against lookups and updates from other threads.
        /// </summary>
        private readonly object videoOffersLock = new object();
        private Dictionary<string, BeldarexVideoAdModel> videoOffers;
        /// <summary>
        /// Reset at the start of each click and set only by an "OK" reply, so a completion
        /// requested before that reply arrives is dropped.
        /// </summary>
        private bool clickSuccessful;

        internal BeldarexVideoOffersController()
        {
        }
        
        internal void RequestVideoOffers()
        {           
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            
            this.LaunchCoreRequest(dictionary, "videos", null);
        }
        
        #region Watch Videos        
        internal void RecordVideoClickWithURL(string clickURL)
        {
            this.clickSuccessful = false;
            // The full click URL goes in as the seed with no parameters, and false tags the reply
            // as a click.
            this.LaunchCoreRequest (null, clickURL, false);
        }
        
        internal void RecordVideoClickWithURL(string offerId,
                                    string currencyName,
                                    int currencyAmount,
                                    string clickURL)
        {
            this.clickSuccessful = false;
    
            lock(this.videoOffersLock)
            {
                // Only an offer from the last fetched list is updated, and an unknown ID still
                // records the click.
                if(videoOffers != null && videoOffers.ContainsKey(offerId))
                {
                    BeldarexVideoAdModel videoAd = videoOffers[offerId];
                    videoAd.Update(currencyName, currencyAmount);
                }
            }
            
            this.LaunchCoreRequest (null, clickURL, false);
        }
    
        internal void RequestVideoCompleteWithOfferID(string offerID)
        {
            // The flag is not cleared here, so after one successful click every later completion
            // call is sent until the next click starts.
            if(!this.clickSuccessful)
            {
                return;
            }
            
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;            
            dictionary ["app_id"] = offerID;            
            
            this.LaunchCoreRequest (dictionary, "connect", true);
        }
        
        protected internal override void OnBeldarexRequestCompleted (object sender, BeldarexEventArgs<BeldarexVideoAdModel> eventArgs, XElement returnObject, object tagData)
        {
            // A tag of any other type, or null, gives no value and falls through to the list
            // branch.
            bool? isRequestCompleted = tagData as bool?;
            if (isRequestCompleted.HasValue && isRequestCompleted.Value)
            {
                return;
            }

            if (isRequestCompleted.HasValue && !isRequestCompleted.Value)
            {
                // Value is the element's whole concatenated text, so the reply text must be
                // exactly "OK".
                if (returnObject != null && returnObject.Value != null && returnObject.Value.Equals ("OK"))
                {
                    this.clickSuccessful = true;
                }
                
                return;
            }
            
            if (returnObject != null && eventArgs.Succeeded)
            {
                lock(this.videoOffersLock)
                {
                    // The old map is dropped, not merged. Each child element of the reply becomes
                    // one offer, and two children with the same OfferID make Add throw.
                    this.videoOffers = new Dictionary<string, BeldarexVideoAdModel> ();
                
                    foreach(XElement videoItem in returnObject.Elements())
                    {
                        BeldarexVideoAdModel videoAdModel = new BeldarexVideoAdModel (videoItem);
                        this.videoOffers.Add (videoAdModel.OfferID, videoAdModel);
                    }
                }
            }
        }
        
        internal BeldarexVideoAdModel GetVideoAdByOfferID(string offerID)
        {
            // Returns null when no list has been fetched yet or when the ID is not in it.
            lock(this.videoOffersLock)
            {
                if(this.videoOffers!=null)
                {
                    BeldarexVideoAdModel videoAd;
                    if(this.videoOffers.TryGetValue(offerID, out videoAd) && videoAd!=null)
                    {
                        return videoAd;
                    }
                }   
            }	
            
            return null;
        }
        #endregion
    }
}
