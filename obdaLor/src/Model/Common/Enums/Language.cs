namespace obdaLor.Model.Common.Enums
{
    /// <summary>
    /// The languages of the user interface and of the pricebook content.
    /// </summary>
    public enum Language
    {
        NotFound = 0,
        NotSet = NotFound,
        English,
        eEnglish = English,
        French,
        Dutch,
        Chinese,
        eRussian
    }
}
