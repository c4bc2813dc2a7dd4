using NORREMEX.ExtraBackup.Common;
using NORREMEX.ExtraBackup.Service;
using System;
using System.Threading;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    static class Program
    {
        /// <summary>
        /// Starts the service in the tray. With a task ID as its argument it hands the task to the
        /// running service instead and ends.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            using (Mutex mutex = new Mutex(true, ConstantsSystem.MUTEX_SERVICE, out createdNew))
            {
                if (args.Length > 0)
                {
                    Remoting.SendTask(Convert.ToInt64(args[0]));
                    return;
                }
                // Only one service runs at a time.
                if (!createdNew)
                    return;

                Translator.LoadTranslationFromFile();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                frmExtra form = new frmExtra();
                Translator.TranslateForm(form);
                // The channel opens once the form has started the watchers, so no caller
                // reaches the program before then.
                Remoting.OpenChannel();
                Application.Run(form);
            }
        }
    }
}
