using System;
using System.Runtime.CompilerServices;

namespace alveTra
{
    /// <summary>
    /// Whether the code runs in the XAML designer, read once from App.IsInDesignMode. Where the
    /// WPF assemblies are absent App cannot load, and the answer is false.
    /// </summary>
    public static class DesignMode
    {
        private static bool? _isOn;

        public static bool IsOn
        {
            get
            {
                if (_isOn == null)
                {
                    try
                    {
                        _isOn = ReadApp();
                    }
                    catch (Exception)
                    {
                        _isOn = false;
                    }
                }
                return _isOn.Value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadApp()
        {
            return App.IsInDesignMode;
        }
    }
}
