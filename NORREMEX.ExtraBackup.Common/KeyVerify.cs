/*
 * Decides whether the application runs registered, in trial or expired. IsRegistered first asks
 * proverka, which starts a helper executable and checks the values it leaves in the temp folder.
 * If that fails, IsRegistered falls back to a trial clock kept in the current user's registry.
 * EnterKey passes a key to the same helper through a temp file and then runs the same check. The
 * results go into the static Settings.RName and Settings.Quantity and into the static LastD,
 * DemoND and DemoNDay, which every instance shares.
 */
using System;
using System.Management;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;

namespace NORREMEX.ExtraBackup.Common
{
    public class KeyVerify
    {
        /// <summary>
        /// Opened or created for each instance. eDATA holds the trial start time and eLDATA holds
        /// the last time the program was seen.
        /// </summary>
        RegistryKey DemoNKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\uses");


        public static DateTime LastD;
        /// <summary>
        /// Ticks at construction, passed to the helper as a nonce. proverka accepts the reply only
        /// if it echoes this exact number.
        /// </summary>
        public long rndcode = DateTime.Now.Ticks;



        public void DemoNSave()
        {
            // The start time is written only once, when no value exists yet.
            if (Convert.ToDateTime(DemoNKey.GetValue("eDATA", DateTime.MinValue)) == DateTime.MinValue)
            {
                DemoNKey.SetValue("eDATA", DateTime.Now);
            }
            // If the clock is earlier than the last recorded time, eLDATA is left alone, so the
            // stored "last seen" value never moves backwards.
            if (DateTime.Now < LastD)
                return;
            
            DemoNKey.SetValue("eLDATA", DateTime.Now);

        }

        /// <summary>
        /// Missing values default to now, so on a first run both LastD and DemoND start at the
        /// current time.
        /// </summary>
        public void DemoNLoad()
        {
            try
            {
                LastD = Convert.ToDateTime(DemoNKey.GetValue("eLDATA", DateTime.Now));
            }
            catch
            {
                LastD = DateTime.Now;
            }

            try
            {
                DemoND = Convert.ToDateTime(DemoNKey.GetValue("eDATA", DateTime.Now));
            }
            catch
            {
                DemoND = DateTime.Now;
            }
        }
        public static int DemoNDaY = 30;
        public static string DemoNPrice = "29.95$";
        /// <summary>
        /// Starts at the 30 trial days and is lowered in IsRegistered by the days that have passed.
        /// </summary>
        public static int DemoNDay = DemoNDaY;
        public static DateTime DemoND = DateTime.MinValue;

        /// <summary>
        /// Returns 0 when registered, 1 while trial days remain and 2 when the trial has expired or
        /// the clock looks wound back. The load runs before the save, so LastD keeps the previous
        /// run's time for the check further down.
        /// </summary>
        public int IsRegistered()
        {
            if (proverka())
                return 0;

            KeyVerify DemoN = new KeyVerify();
            try
            {
                DemoN.DemoNLoad();
            }
            catch
            {

            }


            try
            {
                DemoN.DemoNSave();
            }
            catch
            {

            }

            // A start time in the future means the clock was set back, so the result is expired.
            long dayss = DateTime.Now.Ticks - DemoND.Ticks;
            
            if (dayss < 0)
            {
                DemoNDay = 0;
                return 2;
            }

            // 10,000,000 ticks per second, then minutes, hours and days. For example, 3 days and 5
            // hours come to 3 whole days, so DemoNDay goes from 30 to 27 and the result is 1.
            long DayS11 = dayss / 10000000 / 60 / 60 / 24;
            DemoNDay -= (int)DayS11;
            
            if (DemoNDay <= 0)
            {
                DemoNDay = 0;
                return 2;
            }
            // Catches a clock that is not later than the last recorded run, unless Settings.pLoad
            // is set.
            if (DateTime.Now <= LastD && !Settings.pLoad)
            {
                DemoNDay = 0;
                return 2;
            }
            
            return 1;
        }

        /// <summary>
        /// True only if the helper accepts the key in the check that follows.
        /// </summary>
        public bool EnterKey(string KeyCode)
        {
            rewrite(KeyCode);
            
            if (proverka())
                return true;
            return false;
        }
        /// <summary>
        /// The key goes to ar_up.temp in the temp folder, and the helper is started with no
        /// arguments. The loop then waits up to about one second (10 × 100 ms) for that file to
        /// disappear.
        /// </summary>
        public void rewrite(string KeyCode)
        {
            string namepatch = System.IO.Path.GetTempPath() + "\\";
            FileInfo oFileInfo;
            // A relative path, so it is resolved against the current working directory.
            oFileInfo = new FileInfo("server_x86_x64.exe");

            if (oFileInfo.Exists == true)
            {
                FileStream stream = new FileStream(namepatch + "ar_up.temp", FileMode.Create, FileAccess.Write);
                StreamWriter StreamWriterInstance = new StreamWriter(stream);
                StreamWriterInstance.WriteLine(KeyCode);
                StreamWriterInstance.Close();
                stream.Close();
                Process.Start("server_x86_x64.exe");
            }

            for (int j = 0; j < 10; j++)
            {
                oFileInfo = new FileInfo(namepatch + "ar_up.temp");
                if (oFileInfo.Exists == false)
                    break;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Clears RName and Quantity first, so any early return leaves them unregistered. Any
        /// exception, including a short reply string, returns false.
        /// </summary>
        public bool proverka()
        {
            string namepatch = System.IO.Path.GetTempPath();
            Settings.RName = "unreg";
            Settings.Quantity = 0;
            try
            {
                int error = 1;
                string s1 = "";
                FileInfo oFileInfo;
                // Old reply files are deleted so that only files written after this launch are
                // read.
                oFileInfo = new FileInfo(namepatch + "p.temp");
                if (oFileInfo.Exists == true)
                    File.Delete(namepatch + "p.temp");
                oFileInfo = new FileInfo(namepatch + "ar_dw.temp");
                if (oFileInfo.Exists == true)
                    File.Delete(namepatch + "ar_dw.temp");

                oFileInfo = new FileInfo("server_x86_x64.exe");

                if (oFileInfo.Exists == true)
                {
                    Process.Start("server_x86_x64.exe", rndcode.ToString());
                }
                else
                {
                    return false;
                }

                // Polls for up to about 5 seconds (50 × 100 ms) for the helper's p.temp marker.
                for (int j = 0; j < 50; j++)
                {
                    oFileInfo = new FileInfo(namepatch + "p.temp");
                    if (oFileInfo.Exists == true)
                        break;
                    Thread.Sleep(100);
                }

                oFileInfo = new FileInfo(namepatch + "p.temp");

                if (oFileInfo.Exists == false)
                    return false;

                File.Delete(namepatch + "p.temp");

                oFileInfo = new FileInfo(namepatch + "ar_dw.temp");

                if (oFileInfo.Exists == true)
                {
                    IniFile urLs = new IniFile(namepatch + @"\ar_dw.temp");
                    // The name, the quantity and the echoed nonce are read from section "ar".
                    Settings.RName = urLs.IniReadValue("ar", "{GUID 890-584-351}", "");
                    Settings.Quantity = Convert.ToInt32(urLs.IniReadValue("ar", "{GUID 890-584-352}", "0"));
                    s1 = urLs.IniReadValue("ar", "{GUID 890-584-353}", "");
                    File.Delete(namepatch + "ar_dw.temp");
                }


                if (Settings.RName.Trim().Length > 0)
                {
                    // All three must hold. The quantity must be positive, s1 must equal rndcode,
                    // and the last letter of the name must equal the sixth character from the end
                    // of s1. For s1 = "638123456789012345", index 12 is '0', so "Owner0" passes
                    // and becomes "Owner".
                    if (Settings.Quantity > 0 && rndcode.ToString() == s1 && Settings.RName[Settings.RName.Length - 1].ToString() == s1[s1.Length - 6].ToString())
                    {
                        Settings.RName = Settings.RName.Substring(0, Settings.RName.Length - 1);
                        error = 0;
                    }
                }
                else
                {
                    Settings.RName = "Unreg";
                    return false;
                }
                if (error == 0)
                {
                    return true;
                }
                Settings.RName = "Unreg";
                return false;
            }
            catch 
            {
                return false;
            }
        }




    }
} 
