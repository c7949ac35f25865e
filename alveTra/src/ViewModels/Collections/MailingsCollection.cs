/*
 * Groups a flat list of mailings into one collection item per year, each holding its own mailings
 * and count. It also gives every mailing a display description derived from its number. The
 * collection constructor does all the grouping. Items compare by year only, which is how an
 * existing year entry is found.
 */
using obdaLor.Model.Common;
using Enums = obdaLor.Model.Common.Enums;
using obdaLor.Model.DataContract;
using System;
using System.Collections.Generic;

namespace alveTra.ViewModels.Collections
{
    /// <summary>
    /// Represents collecyion of available mailings
    /// </summary>
    public class MailingsCollection : ExObservableCollection<MailingsCollectionItem>
    {
        public MailingsCollection()
        {

        }

        /// <summary>
        /// Mailings are modified in place: each one's Description is overwritten before grouping. A
        /// null mailingList throws when enumerated.
        /// </summary>
        public MailingsCollection(Enums.Service service, Enums.PriceRegion priceRegion, List<Mailing> mailingList)
            : this()
        {
            foreach (Mailing mailing in mailingList)
            {
                // The match is case-sensitive. The word "Setup", hyphens and spaces are stripped
                // and "RX" is prefixed, so "Setup 12-3" becomes "RX123".
                if (mailing.Number.Contains("Setup"))
                {    
                    mailing.Description = "RX" + mailing.Number.Replace("Setup", "").Replace("-", "").Replace(" ", "");
                }
                else
                {
                    mailing.Description = mailing.Number;
                }

                MailingsCollectionItem item = new MailingsCollectionItem() { eService = service, eRegion = priceRegion, Year = mailing.Date.Year };
                // IndexOf finds an existing item by year through Equals. For example, mailings
                // dated 2021, 2021 and 2022 give two items, with counts 2 and 1.
                Int32 itemIndex = Items.IndexOf(item);
                if (itemIndex == -1)
                {
                    item.Mailings.Add(mailing);
                    item.MailingsCount = item.Mailings.Count;
                    Items.Add(item);
                }
                else
                {
                    MailingsCollectionItem yearItem = Items[itemIndex];
                    // A mailing already present in that year's list is skipped, so duplicates do
                    // not raise the count.
                    if (!yearItem.MailingExists(mailing))
                    {
                        yearItem.Mailings.Add(mailing);
                        yearItem.MailingsCount = yearItem.Mailings.Count;
                        Items[itemIndex] = yearItem;
                    }
                }
            }
        }
    }

    /// <summary>
    /// represnts a collection item of available mailings
    /// </summary>
    public class MailingsCollectionItem : NotificationEntity, IEquatable<MailingsCollectionItem>
    {
        public Enums.Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

        public Enums.Service eService { get; set; }
        public Enums.PriceRegion eRegion { get; set; }
        public int Year { get; set; }
        public int MailingsCount { get; set; }
        public ExObservableCollection<Mailing> Mailings { get; set; }

        public MailingsCollectionItem()
        {
            MailingsCount = 0;
            Mailings = new ExObservableCollection<Mailing>();
        }

        public override string ToString()
        {
            return Year.ToString();
        }

        #region IEquatable<MailingsCollectionItem> Members

        /// <summary>
        /// Service and region are ignored. Within one collection they are the same for every item,
        /// since the constructor sets them from its arguments.
        /// </summary>
        public bool Equals(MailingsCollectionItem other)
        {
            return (Year == other.Year);
        }
        
        #endregion

        public bool MailingExists(Mailing mailing)
        {
            return (Mailings.Contains(mailing));
        }

        /// <summary>
        /// Does not update MailingsCount, so Description keeps showing the count last assigned.
        /// </summary>
        public void AddMailing(Mailing mailing)
        {
            if (!Mailings.Contains(mailing))
            {
                Mailings.Add(mailing);
            }
        }

        public String Description
        {
            get
            {
                // Year and count sit between two resource texts. For example, year 2021 with 3
                // mailings gives the 314 text, then "2021 - 3", then the 315 text.
                return String.Format("{0} {1} - {2} {3}", Utils.GetResourceString(314), Year, MailingsCount, Utils.GetResourceString(315));
            }
        }
    }
}
