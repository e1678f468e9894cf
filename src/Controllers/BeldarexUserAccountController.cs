/*
 * Reads, spends and awards the user's points through three server calls that share one completion
 * handler. Each call passes its PointsType as tag data. The handler stamps that type on the model
 * and hands the UserAccountObject element to BeldarexUserAccountManager. It then copies the
 * updated balance, currency name and points ID from the manager's shared model before raising the
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Beldarex.Models;

namespace Beldarex.Controllers
{
    internal class BeldarexUserAccountController : BeldarexController<BeldarexUserAccountModel>
    {
        internal void GetTapPoints()
        {
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;

            this.LaunchCoreRequest(dictionary, "get_vg_store_items/user_account", BeldarexUserAccountModel.PointsType.PointsRefreshed); 
        }

        internal void SpendTapPoints(int amount)
        {
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            dictionary ["tap_points"] = amount.ToString();

            this.LaunchCoreRequest(dictionary, "points/spend", BeldarexUserAccountModel.PointsType.PointsSpent);
        }

        internal void AwardTapPoints(int amount)
        {
            // Integer division turns milliseconds into whole seconds, so 1,234,567 ms gives
            // "1234".
            string timestamp = string.Format("{0}", BeldarexConnect.CurrentTimeMillis / 1000);
            Guid guid = System.Guid.NewGuid();
            // The timestamp, amount and GUID string fed to the verifier are the same values sent
            // below, and the digest is lowercased before sending.
            string verifier = BeldarexConnect.TJCSHA256CommonParamsWithTimeStamp(timestamp, amount.ToString(), guid.ToString()).ToLower();
            
            Dictionary<string, string> dictionary = BeldarexConnect.Instance.GenericParameters ();
            dictionary ["publisher_user_id"] = BeldarexConnect.Instance.UserID;
            dictionary ["tap_points"] = amount.ToString();
            dictionary ["timestamp"] = timestamp;
            dictionary ["verifier"] = verifier;
            dictionary ["guid"] = guid.ToString();

            this.LaunchCoreRequest(dictionary, "points/award", BeldarexUserAccountModel.PointsType.PointsAwarded);
        }
        
        protected internal override void OnBeldarexRequestCompleted (object sender, BeldarexEventArgs<BeldarexUserAccountModel> eventArgs, XElement returnObject, object tagData)
        {
            // Unboxes the tag set by the calling method. It is stamped on the model before any
            // check, so failed results still say which call they answer.
            BeldarexUserAccountModel.PointsType currentType = (BeldarexUserAccountModel.PointsType)tagData;
            eventArgs.Model.Type = currentType;
            
            XElement userAccountXMLElement = returnObject != null ? returnObject.Element ("UserAccountObject") : null;
            if (userAccountXMLElement == null && eventArgs.Succeeded)
            {
                eventArgs.ErrorType = BeldarexResponseError.StatusNotOK;
                eventArgs.ErrorMessage = string.Format ("No userAccountObject recieved from the server.");
                eventArgs.Succeeded = false;
            }
            
            if (eventArgs.Succeeded)
            {
                // Passing true lets the manager raise its own earned-points event and message box
                // before this controller's event, whenever the new balance is higher than the
                // stored one.
                BeldarexUserAccountManager.Instance.UpdateWithXML (userAccountXMLElement, true);
                eventArgs.Model.Points = BeldarexUserAccountManager.Model.Points;
                eventArgs.Model.CurrencyName = BeldarexUserAccountManager.Model.CurrencyName;
                eventArgs.Model.PointsID = BeldarexUserAccountManager.Model.PointsID;
            }
            
            this.TriggerEvent (sender, eventArgs);                  
        }
    }
}
