namespace alveTra.ViewModels
{
    /// <summary>
    /// The ribbon group of the product the Reader shows, the open pricebook: a print button bound
    /// to it prints the subscription's pending update page, whatever its context menu says.
    /// </summary>
    public abstract class ProductRibbonGroupViewModel
    {
    }
}
