using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WindowsFormsApplication1;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// A tray form in the test process, as the program makes it; disposed before the test process
    /// ends, while the X display is still there.
    /// </summary>
    public class TrayFixture : IDisposable
    {
        public readonly frmExtra Form = new frmExtra();

        public NotifyIcon Icon
        {
            get { return (NotifyIcon)Tray.Field(Form, "notifyEB"); }
        }

        public void Dispose()
        {
            Tray.Close(Form);
        }
    }

    /// <summary>
    /// The tray form's private parts.
    /// </summary>
    public static class Tray
    {
        /// <summary>
        /// Stops the form hearing the service's messages, then disposes it.
        /// </summary>
        public static void Close(frmExtra form)
        {
            typeof(NORREMEX.ExtraBackup.Service.OutPut).GetEvent("LogMessage").RemoveEventHandler(null, Delegate.CreateDelegate(typeof(EventHandler), form, "OutPut_LogMessage"));
            ((NotifyIcon)Field(form, "notifyEB")).Visible = false;
            form.Dispose();
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static void Call(object target, string name, params object[] args)
        {
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>
        /// The placeholder tray icons are told apart by their shade of grey.
        /// </summary>
        public static int Shade(Icon icon)
        {
            using (Bitmap bitmap = icon.ToBitmap())
                return bitmap.GetPixel(8, 8).R;
        }
    }
}
