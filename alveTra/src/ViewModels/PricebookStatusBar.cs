namespace alveTra.ViewModels
{
    /// <summary>
    /// The status a pricebook source shows: what it is busy with, its message, and the element
    /// whose status is on view.
    /// </summary>
    public class PricebookStatusBar : ViewModelBase
    {
        private PricebookStatus _Status;
        public PricebookStatus Status
        {
            get { return _Status; }
            set { SetValue(ref _Status, value, "Status"); }
        }

        private string _Message = string.Empty;
        public string Message
        {
            get { return _Message; }
            set { SetValue(ref _Message, value, "Message"); }
        }

        private object _StatusBarElement;
        /// <summary>
        /// The view model whose status the bar shows, e.g. the search group's while a hit loads.
        /// </summary>
        public object StatusBarElement
        {
            get { return _StatusBarElement; }
            set { SetValue(ref _StatusBarElement, value, "StatusBarElement"); }
        }

        public void SetStatus(PricebookStatus status, string message)
        {
            Status = status;
            Message = message;
        }
    }
}
