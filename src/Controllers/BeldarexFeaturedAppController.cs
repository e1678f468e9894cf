/*
 * Fetches one featured offer, caches it, and limits how many times each offered app may be shown.
 * Each fetch builds a model from the BeldarexApp element under OfferArray, then looks up a per-app
 * display count that BeldarexFeaturedAppDBManager keeps in isolated storage. Below the cap the
 * count is raised and the model is reported; at the cap the cache is cleared and a failure is
 * reported. ShowFeaturedApp only hands over what the last successful fetch left cached.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Xml.Linq;

using Beldarex.Models;

namespace Beldarex.Controllers
{
    internal class BeldarexFeaturedAppController : BeldarexController<BeldarexFeaturedAppModel>
    {
        /// <summary>
        /// Static, so one cap is shared by every instance. It is the number of displays allowed,
        /// and -1 means no cap.
        /// </summary>
        private static int featuredAppDisplayCount = 5;
        /// <summary>
        /// Set only by a completed fetch and cleared when the cap is reached, so it is null before
        /// the first fetch and after a refused one.
        /// </summary>
        private BeldarexFeaturedAppModel cachedFeaturedAppModel;
                
        internal void GetFeaturedApp()
        {
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            
            // No tag is needed because the completion handler reads only the XML.
            LaunchCoreRequest (dictionary, "get_offers/featured", null);
        }

        internal void GetFeaturedAppWithCurrencyID(string currencyID)
        {
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            dictionary ["currency_id"] = currencyID;

            LaunchCoreRequest (dictionary, "get_offers/featured", null);
        }
                
        internal void SetFeaturedAppDisplayCount (int displayCount)
        {
            // Example: setting 5 allows 5 displays and 0 allows none. Setting -1 turns the cap off.
            if (displayCount == BeldarexConnect.TJC_FEATURED_COUNT_INF)
            {
                // Either branch stores the given value in the static field, so the new cap applies
                // to every instance from the next completed fetch on.
                featuredAppDisplayCount = BeldarexConnect.TJC_FEATURED_COUNT_INF;
            } 
            else
            {
                featuredAppDisplayCount = displayCount;
            }
        }
        
        internal void ShowFeaturedApp (Action<BeldarexFeaturedAppModel> showFeaturedAction)
        {     
            if (this.cachedFeaturedAppModel != null)
            {
                // Does nothing when nothing is cached, and the caller is not told that no app was
                // available.
                showFeaturedAction(this.cachedFeaturedAppModel);
            }
        }        
        
        protected internal override void OnBeldarexRequestCompleted (object sender, BeldarexEventArgs<BeldarexFeaturedAppModel> eventArgs, XElement returnObject, object tagData) 
        {
            XElement offerElement = returnObject != null ? returnObject.Element ("OfferArray") : null;
            if (offerElement == null && eventArgs.Succeeded)
            {
                eventArgs.ErrorType = BeldarexResponseError.StatusNotOK;
                eventArgs.ErrorMessage = string.Format ("No OfferArray xml element returned for FeaturedAppRequest");
                eventArgs.Succeeded = false;
            }
            
            // Becomes null when OfferArray was missing, and this check then leaves the earlier
            // error message in place.
            XElement beldarexAppElement = offerElement != null ? offerElement.Element ("BeldarexApp") : null;
            if (beldarexAppElement == null && eventArgs.Succeeded)
            {
                eventArgs.ErrorType = BeldarexResponseError.StatusNotOK;
                eventArgs.ErrorMessage = string.Format ("No BeldarexApp xml element returned for FeaturedAppRequest");
                eventArgs.Succeeded = false;
            }
                        
            if (eventArgs.Succeeded)
            {                
                // Each completion builds a new manager, which reads the stored counts from
                // isolated storage again.
                BeldarexFeaturedAppDBManager dbManager = new BeldarexFeaturedAppDBManager ();
            
                // cache the featured app
                this.cachedFeaturedAppModel = new BeldarexFeaturedAppModel (beldarexAppElement);
            
                // The stored counts are keyed by this hash code, not by the StoreID value itself.
                int storeID = cachedFeaturedAppModel.StoreID.GetHashCode ();
                int count = dbManager.GetDisplayedCountForStoreID(storeID);
    
                // The cap is skipped entirely when it is unlimited or when the featured app is
                // this app itself. In both cases the app's count is neither checked nor raised.
                if (BeldarexFeaturedAppController.featuredAppDisplayCount != BeldarexConnect.TJC_FEATURED_COUNT_INF
                    && !BeldarexConnect.Instance.AppID.Equals (cachedFeaturedAppModel.StoreID))
                {
                    // With the default cap of 5, stored counts 0 through 4 are allowed and raised.
                    // Once the stored count reaches 5, the app is refused on every later fetch.
                    if (count < BeldarexFeaturedAppController.featuredAppDisplayCount)
                    {
                        dbManager.IncrementDisplayedCountForStoreID (storeID);
                    }
                    else
                    {
                        // Clear out the cachedFeaturedAppModel so we don't show the same app after it hits its max count
                        this.cachedFeaturedAppModel = null;
                        
                        // Unlike the StatusNotOK failures above, the refusal carries NoError with
                        // Succeeded false. The message ends with the cap after a space, as in
                        // "...max display count. 5".
                        eventArgs.ErrorType = BeldarexResponseError.NoError;
                        eventArgs.ErrorMessage = string.Format ("FeaturedApp has reached the max display count. " + BeldarexFeaturedAppController.featuredAppDisplayCount);
                        eventArgs.Succeeded = false;
                        this.TriggerEvent(sender, eventArgs);
                    
                        return;
                    }
                }

                // The reported model is the cached object itself, so changes a subscriber makes to
                // it show up in later ShowFeaturedApp calls.
                eventArgs.Model = this.cachedFeaturedAppModel;
            }

            this.TriggerEvent (sender, eventArgs);            
        }
    }
}
