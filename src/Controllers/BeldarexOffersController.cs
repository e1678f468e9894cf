/*
 * Builds the offers web page URL without downloading anything and reports it straight to
 * subscribers. RequestOffersURL asks the base class for the URL of a "get_offers/webpage" request.
 * On a non-empty result it raises the event with the URL in a new model, which starts with
 * Succeeded set to true. The completion handler is empty because no download is started.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Beldarex.Models;

namespace Beldarex.Controllers
{
    internal class BeldarexOffersController : BeldarexController<BeldarexURLModel>
    {
        internal void ShowOffers()
        {
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            this.RequestOffersURL(dictionary);
        }
        
        internal void ShowOffersWithCurrencyID (string currencyID, bool enableCurrencySelector)
        {
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["currency_id"] = currencyID;
            // The selector flag is sent as "1" when enabled and "0" otherwise.
            dictionary ["currency_selector"] = enableCurrencySelector ? "1" : "0";
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            this.RequestOffersURL(dictionary);
        }

        private void RequestOffersURL (Dictionary<string, string> parameters)
        {
            string url = this.RequestURL (parameters, "get_offers/webpage", null);
            // A busy controller yields null here after the base class has already raised its error
            // event, so subscribers get that failure and no URL.
            if (!string.IsNullOrEmpty (url))
            {
                BeldarexEventArgs<BeldarexURLModel> eventArgs = new BeldarexEventArgs<BeldarexURLModel>();
                eventArgs.Model.URL = url;
                this.TriggerEvent(this, eventArgs);
            }
        }
    
        protected internal override void OnBeldarexRequestCompleted (object sender, BeldarexEventArgs<BeldarexURLModel> eventArgs, XElement returnObject, object tagData) 
        {
        }
    }
}
