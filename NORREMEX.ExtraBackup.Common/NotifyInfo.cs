using System;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// One message of the service about a task, passed to the interface through Notify.
    /// </summary>
    [Serializable]
    public class NotifyInfo
    {
        public NotifyInfo()
        {
            DateCreated = DateTime.Now;
        }

        public long TaskID { get; set; }
        public EBEvents Event { get; set; }
        public EventType Type { get; set; }
        public bool IsRestore { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Progress in percent; 0 when the message carries none.
        /// </summary>
        public double StateComplited { get; set; }
        public DateTime DateCreated { get; set; }
        public string ExceptionDescription { get; set; }
    }
}
