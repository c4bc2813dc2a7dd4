/*
 * Keeps, for each event, the alert the user chose, as read from the registry. LoadSettings
 * rebuilds the whole map from the subkeys of Settings.masterKey\Alerts, and GetEventSetting looks
 * up a NotifyInfo's event in that map. Until LoadSettings has run, every lookup gives null.
 */
namespace NORREMEX.ExtraBackup.Common
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;

    /// <summary>
    /// The alerts set for events, stored under Settings.masterKey\Alerts\&lt;EBEvents name&gt;.
    /// </summary>
    public class AlertSettings
    {
        /// <summary>
        /// Filled only by LoadSettings, so an event without a subkey has no entry.
        /// </summary>
        private Dictionary<EBEvents, AlertEventSetting> events = new Dictionary<EBEvents, AlertEventSetting>();

        public void LoadSettings()
        {
            // Clearing first means an alert whose subkey was removed is gone after a reload. A
            // missing Alerts key leaves the map empty.
            events.Clear();
            using (RegistryKey key = Settings.masterKey.OpenSubKey("Alerts"))
            {
                if (key == null)
                    return;
                foreach (string name in key.GetSubKeyNames())
                {
                    // The parse ignores case, so a subkey name only has to match an event name
                    // letter for letter.
                    EBEvents ev;
                    // A subkey that names no event is ignored.
                    if (!Enum.TryParse(name, true, out ev))
                        continue;
                    using (RegistryKey eventKey = key.OpenSubKey(name))
                    {
                        AlertEventSetting setting = new AlertEventSetting();
                        // A missing value reads as false or empty. Two subkeys that parse to the
                        // same event, such as names that differ only in case, both write
                        // events[ev], and the one read last wins.
                        setting.ShowBalloon = Convert.ToBoolean(eventKey.GetValue("ShowBalloon", false));
                        setting.PlaySound = Convert.ToBoolean(eventKey.GetValue("PlaySound", false));
                        setting.FilePath = Convert.ToString(eventKey.GetValue("FilePath", string.Empty));
                        setting.SendEmail = Convert.ToBoolean(eventKey.GetValue("SendEmail", false));
                        events[ev] = setting;
                    }
                }
            }
        }

        /// <summary>
        /// The alert set for the message's event, or null when none is set.
        /// </summary>
        public AlertEventSetting GetEventSetting(NotifyInfo info)
        {
            AlertEventSetting setting;
            // Returns the stored instance itself, so a caller that changes it also changes the
            // loaded settings.
            if (events.TryGetValue(info.Event, out setting))
                return setting;
            return null;
        }
    }
}
