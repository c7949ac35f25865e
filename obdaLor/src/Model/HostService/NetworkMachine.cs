/*
 * Holds one network machine's row state for the add-machine window and raises a change notice
 * whenever a setter stores a different value. Each property pairs a private field with a setter
 * that compares first, so assigning an equal value raises nothing and no binding is refreshed. The
 * string passed to RaisePropertyChanged must match the property's name exactly, or a bound view
 * will not see the change.
 */
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A machine found on the network, as its row in the add-machine window shows it: its name,
    /// the result of testing its document services and which of its buttons are offered.
    /// </summary>
    public class NetworkMachine : NotificationEntity
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        private Language _eLanguage;
        public Language eLanguage
        {
            get { return _eLanguage; }
            set
            {
                if (_eLanguage != value)
                {
                    _eLanguage = value;
                    RaisePropertyChanged("eLanguage");
                }
            }
        }

        /// <summary>
        /// The != on strings compares content, so reassigning equal text raises no notice, even
        /// when the new value is a different string instance.
        /// </summary>
        private string _testResultMessage;
        public string TestResultMessage
        {
            get { return _testResultMessage; }
            set
            {
                if (_testResultMessage != value)
                {
                    _testResultMessage = value;
                    RaisePropertyChanged("TestResultMessage");
                }
            }
        }

        /// <summary>
        /// This flag is kept apart from TestResultMessage, so whether the message is shown and what
        /// it says change and notify separately.
        /// </summary>
        private bool _isTestResultMessageActive;
        public bool IsTestResultMessageActive
        {
            get { return _isTestResultMessageActive; }
            set
            {
                if (_isTestResultMessageActive != value)
                {
                    _isTestResultMessageActive = value;
                    RaisePropertyChanged("IsTestResultMessageActive");
                }
            }
        }

        /// <summary>
        /// The two button flags are independent: nothing here ties one to the other or to the test
        /// result, so callers set each one themselves.
        /// </summary>
        private bool _isTestConnectionButtonActive;
        public bool IsTestConnectionButtonActive
        {
            get { return _isTestConnectionButtonActive; }
            set
            {
                if (_isTestConnectionButtonActive != value)
                {
                    _isTestConnectionButtonActive = value;
                    RaisePropertyChanged("IsTestConnectionButtonActive");
                }
            }
        }

        private bool _isSaveMachineButtonActive;
        public bool IsSaveMachineButtonActive
        {
            get { return _isSaveMachineButtonActive; }
            set
            {
                if (_isSaveMachineButtonActive != value)
                {
                    _isSaveMachineButtonActive = value;
                    RaisePropertyChanged("IsSaveMachineButtonActive");
                }
            }
        }
    }
}
