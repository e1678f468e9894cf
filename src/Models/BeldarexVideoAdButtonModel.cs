/*
 * Builds a button's name and URL from the direct children named Name and URL of an XML element;
 * other children are ignored and a repeated child overwrites the earlier value. A null element, or
 * the parameterless constructor, leaves both null.
 */
using System.Xml.Linq;

namespace Beldarex.Models
{
    public class BeldarexVideoAdButtonModel
    {
        #region Public Properties
        public string Name { get; private set; }
        public string URL { get; private set; }
        #endregion

        #region Constructors
        internal BeldarexVideoAdButtonModel()
        {

        }

        internal BeldarexVideoAdButtonModel(XElement videoAdXMLElement)
        {
            if (videoAdXMLElement == null)
            {
                return;
            }

            foreach(XElement element in videoAdXMLElement.Elements())
            {
                // XName.ToString puts a namespace in braces before the local name, so namespaced
                // elements match neither case.
                switch (element.Name.ToString())
                {
                    case "Name":
                        Name = element.Value;
                        break;
                    case "URL":
                        URL = element.Value;
                        break;
                }
            }
        }
        #endregion
    }
}
