using System.ComponentModel;

namespace obdaLor.Model.Common.Enums
{
    /// <summary>
    /// The price regions a pricebook is published for.
    /// </summary>
    public enum PriceRegion
    {
        [Description("Undefined")]
        Undefined = 0,
        none = Undefined,
        [Description("ECA")]
        ECA,
        [Description("Switzerland (French)")]
        SwitzerlandFrench,
        [Description("London Common")]
        LondonCommon,
        [Description("China")]
        China
    }
}
