/*
 * Holds the SMTP settings for alert e-mails, with defaults set in the field initializers.
 * LoadSettings overwrites each field from the matching value under Settings.masterKey\Email.
 * Because each field's current value is passed as the default, a missing value keeps what the
 * field had. If the Email key itself is missing, nothing changes.
 */
namespace NORREMEX.ExtraBackup.Common
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// How alert e-mails are sent, stored under Settings.masterKey\Email.
    /// </summary>
    public class EmailingSettings
    {
        public string From = string.Empty;
        public string To = string.Empty;
        public string Subject = "ExtraBackup";
        public string SMTPServer = string.Empty;
        /// <summary>
        /// 25 is the standard SMTP port, kept when no Port value is stored.
        /// </summary>
        public int Port = 25;
        public bool Authentication = false;
        public string UserName = string.Empty;
        public string Password = string.Empty;

        public void LoadSettings()
        {
            using (RegistryKey key = Settings.masterKey.OpenSubKey("Email"))
            {
                if (key == null)
                    return;
                From = Convert.ToString(key.GetValue("From", From));
                To = Convert.ToString(key.GetValue("To", To));
                Subject = Convert.ToString(key.GetValue("Subject", Subject));
                SMTPServer = Convert.ToString(key.GetValue("SMTPServer", SMTPServer));
                // A stored text such as "587" converts to 587. A text that is not a number makes
                // Convert.ToInt32 throw, after From through SMTPServer have already been set.
                Port = Convert.ToInt32(key.GetValue("Port", Port));
                Authentication = Convert.ToBoolean(key.GetValue("Authentication", Authentication));
                UserName = Convert.ToString(key.GetValue("UserName", UserName));
                Password = Convert.ToString(key.GetValue("Password", Password));
            }
        }
    }
}
