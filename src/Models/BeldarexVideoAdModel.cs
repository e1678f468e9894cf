/*
 * Builds one video ad from the direct children of an XML element: offer id, name, reward amount
 * and currency, video and icon URLs, and a Buttons list. Unknown children are skipped and a
 * repeated child overwrites the earlier value. Amount and CurrencyName have public setters and
 * Update changes both, so the reward can change after parsing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Beldarex.Models
{
    public class BeldarexVideoAdModel
    {
        #region Public Properties
        public string OfferID { get; private set; }
        public string Name { get; private set; }
        public int Amount { get; set; }
        public string CurrencyName { get; set; }
        public string VideoURL { get; private set; }
        public string IconURL { get; private set; }
        public List<BeldarexVideoAdButtonModel> Buttons { get; private set; }
        #endregion

        #region Constructors
        public BeldarexVideoAdModel()
        {
        }

        internal BeldarexVideoAdModel(XElement videoAdXMLElement)
        {
            if (videoAdXMLElement == null)
            {
                return;
            }

            foreach (XElement element in videoAdXMLElement.Elements())
            {
                switch (element.Name.ToString())
                {
                    case "OfferID":
                        OfferID = element.Value;
                        break;
                    case "Name":
                        Name = element.Value;
                        break;
                    case "Amount":
                        // Convert.ToInt32 turns 12 into 12 but throws on empty or non-numeric text
                        // or on values outside int range, which ends the constructor.
                        Amount = Convert.ToInt32(element.Value);
                        break;
                    case "CurrencyName":
                        CurrencyName = element.Value;
                        break;
                    case "VideoURL":
                        VideoURL = element.Value;
                        break;
                    case "IconURL":
                        IconURL = element.Value;
                        break;
                    case "Buttons":
                        // Buttons stays null when the element is missing or has no children; a
                        // second Buttons element replaces the list.
                        if (element.HasElements)
                        {
                            Buttons = new List<BeldarexVideoAdButtonModel>();
                            foreach (XElement buttonElement in element.Elements())
                            {
                                // Each child of Buttons becomes a button whatever its element
                                // name.
                                Buttons.Add(new BeldarexVideoAdButtonModel(buttonElement));
                            }
                        }

                        break;
                }
            }
        }
        #endregion

        internal void Update(string currencyName, int currencyAmount)
        {
            CurrencyName = currencyName;
            Amount = currencyAmount;
        }
    }
}
