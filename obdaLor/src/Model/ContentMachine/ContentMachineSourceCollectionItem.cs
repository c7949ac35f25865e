using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.ContentMachine
{
    /// <summary>
    /// Where a subscription's content is read from: a folder on disk or a content machine.
    /// </summary>
    public class ContentMachineSourceCollectionItem : NotificationEntity
    {
        private ContentOrigin _eOrigin;
        public ContentOrigin eOrigin
        {
            get { return _eOrigin; }
            set
            {
                if (_eOrigin != value)
                {
                    _eOrigin = value;
                    RaisePropertyChanged("eOrigin");
                }
            }
        }

        private string _machineName;
        /// <summary>
        /// The content machine, when the origin is a machine.
        /// </summary>
        public string MachineName
        {
            get { return _machineName; }
            set
            {
                if (_machineName != value)
                {
                    _machineName = value;
                    RaisePropertyChanged("MachineName");
                }
            }
        }
    }
}
