namespace NORREMEX.ExtraBackup.Service.Tasks
{
    using System;
    using System.Security.Principal;

    /// <summary>
    /// Runs a task's file work under an identity; a task holds no account of its own, so this is
    /// the identity the service runs as. Dispose ends the impersonation.
    /// </summary>
    public class WindowsImpersonation : IDisposable
    {
        private WindowsImpersonationContext context;

        public WindowsImpersonation(TaskWork task)
        {
            context = WindowsIdentity.GetCurrent().Impersonate();
        }

        public void Dispose()
        {
            if (context != null)
            {
                context.Undo();
                context = null;
            }
        }
    }
}
