namespace NORREMEX.ExtraBackup.Service
{
    using System;
    using NORREMEX.ExtraBackup.Common;

    /// <summary>
    /// Where the service's messages go: the tray form listens to LogMessage, the interface receives
    /// them through ExtraBackUpService.FireEvent.
    /// </summary>
    public static class OutPut
    {
        /// <summary>
        /// Raised for every message; the sender is the NotifyInfo.
        /// </summary>
        public static event EventHandler LogMessage;

        public static void Write(NotifyInfo info)
        {
            // Delivered in a finally block, which StopTask's thread abort waits for: a remoting
            // call cut short leaves its connection to the interface broken for the next messages.
            try
            {
            }
            finally
            {
                EventHandler handler = LogMessage;
                if (handler != null)
                {
                    handler(info, EventArgs.Empty);
                }
                ExtraBackUpService.FireEvent(info);
            }
        }
    }
}
