using System.Diagnostics;

namespace alveTra
{
    /// <summary>
    /// The Reader's entries in the system event log, opened by App at startup. It is held apart
    /// from App, so that the view models that log their errors load where WPF is absent.
    /// </summary>
    public static class ReaderEventLog
    {
        public static EventLog Current { get; set; }
    }
}
