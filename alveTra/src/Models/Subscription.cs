using obdaLor.Model.Common.Enums;

namespace alveTra.Models
{
    /// <summary>
    /// A subscription as the Reader prints from it: the order, its pricebook and the machine
    /// and program that read it.
    /// </summary>
    public class Subscription
    {
        public string SubscriptionName { get; set; }
        public Service Service { get; set; }
        public PriceRegion PriceRegion { get; set; }
        public Language LanguageCode { get; set; }
        public int OrderNum { get; set; }
        public string RootPath { get; set; }
        public string MachineName { get; set; }
        public string ApplicationName { get; set; }
    }
}
