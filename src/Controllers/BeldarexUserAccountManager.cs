/*
 * Holds the single copy of the user's points balance, currency name and points ID. They are loaded
 * from isolated storage on first use and written back after every server update. UpdateWithXML
 * applies a UserAccountObject element to the shared model, announces any rise in points through
 * its own event and a message box, then saves. Controllers read the results back through the
 * static Model property.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;

using Beldarex.Models; 

namespace Beldarex.Controllers
{
    /// <summary>
    /// Singleton class that maintains information about the user account
    /// </summary>
    internal sealed class BeldarexUserAccountManager
    {
        private static readonly BeldarexUserAccountManager instance;
        /// <summary>
        /// Shared by every reader of Model. UpdateWithXML changes it in place, so code holding the
        /// reference sees the new values.
        /// </summary>
        private static BeldarexUserAccountModel model;

        internal static BeldarexUserAccountManager Instance
        {
            get { return instance; }
        }

        internal static BeldarexUserAccountModel Model
        {
            get{ return model; }
        }

        /// <summary>
        /// Runs once, on the first access to Instance or Model, before either value is returned.
        /// </summary>
        static BeldarexUserAccountManager ()
        {
            instance = new BeldarexUserAccountManager ();
            model = new BeldarexUserAccountModel ();

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication ())
            {
                string pointsName = null;
                string pointsEarned = null;
                string pointsId = null;
                
                // The save file holds three text lines in the order points, currency name, points
                // ID, the same order Save writes.
                if (userStore.FileExists ("TJC_SAVE_FILE"))
                {
                    using (IsolatedStorageFileStream readFile = userStore.OpenFile ("TJC_SAVE_FILE", System.IO.FileMode.Open))
                    {
                        if (readFile != null)
                        {
                            using (StreamReader readStream = new StreamReader (readFile))
                            {
                                pointsEarned = readStream.ReadLine ();
                                pointsName = readStream.ReadLine ();
                                pointsId = readStream.ReadLine ();
                            }
                            readFile.Close ();
                        }
                    }
                }
                // Missing or empty lines fall back to "Points", 0 and the current user ID, so a
                // first run without a file gets these defaults.
                if (string.IsNullOrEmpty (pointsName))
                {
                    pointsName = "Points";
                }

                if (string.IsNullOrEmpty (pointsEarned))
                {
                    pointsEarned = 0.ToString ();
                }
                
                if (string.IsNullOrEmpty (pointsId))
                {
                    // The user ID is read from BeldarexConnect at the moment this constructor
                    // runs.
                    pointsId = BeldarexConnect.Instance.UserID;
                }
                
                model.CurrencyName = pointsName;
                
                // A line that is not a whole number, such as "12.5" or "abc", makes
                // Convert.ToInt32 throw. The balance then falls back to 0 instead of failing the
                // type's initialization.
                try
                {
                    if (!string.IsNullOrEmpty (pointsEarned))
                    {
                        model.Points = Convert.ToInt32 (pointsEarned);
                    }
                    else
                    {
                        model.Points = 0;
                    }
                }
                catch
                {
                    model.Points = 0;
                }
                
                model.PointsID = pointsId;
            }
        }
        
        internal void UpdateWithXML (XElement userAccountXMLElement, bool checkEarnedPoints)
        {
            // A null element changes nothing and does not save.
            if (userAccountXMLElement == null)
            {
                return;
            }
            
            string currencyName = null;

            // The element must hold TapPoints, CurrencyName and PointsID children. If one is
            // missing, reading its Value throws before anything is saved, although Points may
            // already have been replaced.
            XElement tapPointsElement = userAccountXMLElement.Element ("TapPoints");
            XElement currencyNameElement = userAccountXMLElement.Element ("CurrencyName");
            XElement pointsIdElement = userAccountXMLElement.Element ("PointsID");

            // The old balance is kept so the earned amount can be worked out below.
            int oldPoints = model.Points;
            model.Points = Convert.ToInt32 (tapPointsElement.Value);
                        
            // An empty PointsID in the reply keeps the stored one.
            string pointsID = pointsIdElement.Value;
            if (!string.IsNullOrEmpty (pointsID))
            {
                model.PointsID = pointsID;
            }

            string newCurrencyName = currencyNameElement.Value;
            currencyName = model.CurrencyName;
            // The net effect is that a non-empty new name replaces the stored one and an empty new
            // name keeps it. For example, a stored "Gems" with an empty reply stays "Gems".
            if (!string.IsNullOrEmpty (newCurrencyName))
            {
                if (string.IsNullOrEmpty (currencyName) || !currencyName.Equals (newCurrencyName))
                {
                    currencyName = newCurrencyName;
                }
            }

            // A null stored name combined with an empty reply becomes an empty string rather than
            // null.
            if (string.IsNullOrEmpty (currencyName))
            {
                model.CurrencyName = string.Empty;
            }
            else
            {
                model.CurrencyName = currencyName;
            }

            // Only a rise is announced. Example: old 40 and new 55 shows "You've earned 15 ...",
            // and the event carries the 15 earned.
            if (checkEarnedPoints && oldPoints < model.Points)
            {                
                int earnedPoints = model.Points - oldPoints;

                BeldarexEventArgs<BeldarexUserAccountModel> eventArgs = new BeldarexEventArgs<BeldarexUserAccountModel>();
                eventArgs.Succeeded = true;
                eventArgs.Model.Type = BeldarexUserAccountModel.PointsType.PointsEarned;
                eventArgs.Model.CurrencyName = model.CurrencyName;
                eventArgs.Model.PointsID = model.PointsID;
                eventArgs.Model.Points = earnedPoints;
                
                // This event belongs to the manager and is separate from each controller's event.
                // Its handler sees only the earned amount, not the new balance.
                EventHandler<BeldarexEventArgs<BeldarexUserAccountModel>> handler = this.beldarexManagerHandler;
                if (handler != null)
                {
                    handler(this, eventArgs);
                }
                                
                // Called off the UI thread, the box is queued, so Save below may run before it
                // appears. Called on the UI thread, it blocks until dismissed.
                BeldarexMessageBoxManager.ShowMessage(string.Format("You've earned {0} {1}!", earnedPoints, model.CurrencyName), "Congratulations!", 
                                                    System.Windows.MessageBoxButton.OK, null);
            }
            
            this.Save ();
        }
        
        private void Save ()
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication ())
            {
                // FileMode.Create truncates the old file, and the three lines are written in the
                // order the static constructor reads them.
                using (IsolatedStorageFileStream saveFile = userStore.OpenFile ("TJC_SAVE_FILE", System.IO.FileMode.Create))
                {
                    if (saveFile != null)
                    {
                        using (StreamWriter sw = new StreamWriter (saveFile))
                        {
                            sw.WriteLine (model.Points);
                            sw.WriteLine (model.CurrencyName);
                            sw.WriteLine (model.PointsID);
                        }
                        saveFile.Close ();
                    }
                }
            }
        }

        private event EventHandler<BeldarexEventArgs<BeldarexUserAccountModel>> beldarexManagerHandler;

        internal event EventHandler<BeldarexEventArgs<BeldarexUserAccountModel>> BeldarexEventHandler
        {
            add { this.beldarexManagerHandler += value; }
            remove {this.beldarexManagerHandler -= value; }
        }       
    }
}
