/*
 * Holds a featured app's store ID and full-screen ad address. The internal constructor fills them
 * from the child elements of an XML element, and since both setters are private, code outside the
 * library gets only the empty constructor's null values.
 */
using System.Xml.Linq;

namespace Beldarex.Models
{
    public class BeldarexFeaturedAppModel
    {
        #region Public Properties
        public string StoreID { get; private set; }
        public string FullScreenAdURL { get; private set; }
        #endregion

        #region Constructors
        public BeldarexFeaturedAppModel()
        {
        }

        /// <summary>
        /// Reads the BeldarexApp element. A null element leaves every property null, and unknown
        /// children are skipped.
        /// </summary>
        internal BeldarexFeaturedAppModel(XElement featuredAppXMLElement)
        {
            if (featuredAppXMLElement == null)
            {
                return;
            }

            foreach (XElement element in featuredAppXMLElement.Elements())
            {
                // Name.ToString() includes any namespace as "{uri}name", so only unqualified child
                // names match. A repeated child overwrites the earlier value.
                switch (element.Name.ToString())
                {
                    case "StoreID":
                        StoreID = element.Value;
                        break;
                    case "FullScreenAdURL":
                        FullScreenAdURL = element.Value;
                        break;
                }
            }
        }
        #endregion
    }
}
