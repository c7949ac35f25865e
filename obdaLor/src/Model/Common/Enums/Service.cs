/*
 * Lists the pricebook services a subscription order can be for; EnumExtensions.Description reads
 * each value's Description attribute as its display text, and ImageName builds an image file name
 * from the value.
 */
using System.ComponentModel;

namespace obdaLor.Model.Common.Enums
{
    /// <summary>
    /// The pricebook services a subscription order can be for.
    /// </summary>
    public enum Service
    {
        [Description("Unknown")]
        Unknown = 0,
        /// <summary>
        /// none and Undefined share value 0 with Unknown and carry no Description attribute of
        /// their own.
        /// </summary>
        none = Unknown,
        Undefined = Unknown,
        /// <summary>
        /// The display text drops the member's "e" prefix, but ImageName keeps the member name, so
        /// eRSR shows as "RSR" and its image is eRSR.png.
        /// </summary>
        [Description("RSR")]
        eRSR,
        [Description("SPC")]
        eSPC,
        [Description("PEG")]
        ePEG,
        [Description("TRN")]
        eTRN,
        [Description("SWL")]
        eSWL,
        [Description("Hazard")]
        eHazard,
        [Description("Contents")]
        Contents,
        [Description("EL Base Price")]
        ELBasePrice,
        [Description("EL Certificate")]
        ELCertificate,
        [Description("EL Cook Mold")]
        ELCookMold,
        [Description("EL Green Book")]
        ELGreenBook,
        [Description("EL Water Book")]
        ELWaterBook,
        [Description("Document")]
        Document
    }
}
