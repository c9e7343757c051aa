using System.Configuration;

namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Properties
{
    /// <summary>
    /// The cashier's user settings: the window stays over the till, and hides after a transaction.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AlwaysOnTop
        {
            get { return (bool)this["AlwaysOnTop"]; }
            set { this["AlwaysOnTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MinimizeAfterTransaction
        {
            get { return (bool)this["MinimizeAfterTransaction"]; }
            set { this["MinimizeAfterTransaction"] = value; }
        }
    }
}
