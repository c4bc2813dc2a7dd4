namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// What happens when one event occurs: a balloon, a sound file played, an e-mail sent.
    /// </summary>
    public class AlertEventSetting
    {
        public bool ShowBalloon { get; set; }
        public bool PlaySound { get; set; }
        public string FilePath { get; set; }
        public bool SendEmail { get; set; }
    }
}
