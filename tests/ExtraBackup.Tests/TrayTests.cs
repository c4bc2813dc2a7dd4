/*
 * Drives the tray form held by TrayFixture inside the test process. The tests check the icon and
 * menu it starts with, and the alerts, animation and tooltip that follow messages written through
 * OutPut.Write. They also check the menu items that launch the interface program. Private members
 * are reached by reflection through the Tray helpers, and animation ticks are called directly
 * instead of waiting for the timer. All tests share the one form from the class fixture, so they
 * reset what they touch: the frame index, the alert keys, the copied program and the language
 * setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NORREMEX.ExtraBackup.Common;
using NORREMEX.ExtraBackup.Service;
using Xunit;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// The tray form as the program makes it, fed the messages the worker writes (under Xvfb).
    /// </summary>
    public class TrayTests : IClassFixture<TrayFixture>
    {
        private readonly TrayFixture tray;

        public TrayTests(TrayFixture tray)
        {
            this.tray = tray;
        }

        [Fact]
        public void TrayFormShowsItsIconAndMenuAndStartsTheWatchers()
        {
            Assert.True(tray.Icon.Visible);
            Assert.Equal("ExtraBackup", tray.Icon.Text);
            // 0xc0 is the shade the idle icon reads; the animation test expects the same shade
            // once it stops.
            Assert.Equal(0xc0, Tray.Shade(tray.Icon.Icon));
            // The empty text is the separator between the two items.
            Assert.Equal(new[] { "Open", "", "&About ExtraBackup..." },
                tray.Icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            // Both watchers report Ready by the time the form is shown.
            Assert.True(FileSystemWorker.Ready);
            Assert.True(USBWorker.Ready);
        }

        private static void Write(EBEvents ev, EventType type, string message, double state = 0)
        {
            // Every message is for task 5; state defaults to 0 for messages without progress.
            OutPut.Write(new NotifyInfo() { TaskID = 5, Event = ev, Type = type, Message = message, StateComplited = state });
        }

        [Fact]
        public void AlertShowsABalloonAndPlaysTheSound()
        {
            // A minimal WAV file written by hand, so the Error alert has a sound file to point at.
            string wav = Path.Combine(TestRegistry.NewFolder(), "alert.wav");
            using (var writer = new BinaryWriter(File.Create(wav)))
            {
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + 1600); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(1600);
                writer.Write(new byte[1600]);
            }
            // Alert settings are keyed by event name; only Error is set, so the Information
            // message below must raise no balloon.
            using (RegistryKey key = Settings.masterKey.CreateSubKey(@"Alerts\Error"))
            {
                key.SetValue("ShowBalloon", "True");
                key.SetValue("PlaySound", "True");
                key.SetValue("FilePath", wav);
            }
            int balloons = 0;
            // Counts balloons actually shown; two messages must yield one.
            EventHandler shown = (s, e) => balloons++;
            tray.Icon.BalloonTipShown += shown;
            try
            {
                // The form's window belongs to this thread, which pumps its messages while the
                // alert is written from another one, as the worker does.
                Assert.NotEqual(IntPtr.Zero, tray.Form.Handle);
                Assert.False(tray.Form.InvokeRequired);
                // OutPut.Write runs on another thread, as in the worker; the loop below pumps the
                // form's messages every 10 ms until it ends, so any call the form marshals to its
                // own thread can run while the worker waits.
                var worker = new Thread(() =>
                {
                    Write(EBEvents.Information, EventType.Information, "no alert set");
                    Write(EBEvents.Error, EventType.Error, "it failed");
                });
                worker.Start();
                while (!worker.Join(10))
                    Application.DoEvents();
                Assert.Equal(1, balloons);
                // The balloon's window is made on the form's thread, whose message loop paints and closes it.
                Assert.False(Assert.Single(Application.OpenForms.Cast<Form>()).InvokeRequired);
                // The player is read from MySoundPlayer's private static field; only the location
                // it was given is checked, not playback.
                var player = (SoundPlayer)typeof(MySoundPlayer).GetField("player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Assert.Equal(wav, player.SoundLocation);
            }
            finally
            {
                tray.Icon.BalloonTipShown -= shown;
                // Removes the whole Alerts key, without failing if it is missing, so later tests
                // start with no alerts.
                Settings.masterKey.DeleteSubKeyTree("Alerts", false);
            }
        }

        [Fact]
        public void TrayIconCyclesWhileATaskRunsAndShowsProgress()
        {
            var form = tray.Form;
            // The frame index is shared with the other tests, so it is reset to make the shade
            // sequence below start from a known frame.
            form.AnimationIcoIndex = 0;
            Write(EBEvents.Task_Started, EventType.Begin, "started");
            var shades = new List<int>();
            for (int i = 0; i < 7; i++)
            {
                // Each call runs one timer tick by reflection, with the form as sender.
                Tray.Call(form, "tAnimation_Tick", form, EventArgs.Empty);
                shades.Add(Tray.Shade(tray.Icon.Icon));
            }
            Assert.Equal(new[] { 0xc0, 0x80, 0xc0, 0x40, 0xc0, 0x40, 0xc0 }, shades);

            Write(EBEvents.Task_Zipping_Progress, EventType.Positive, "Compressing: 42.00%", 42);
            // The tooltip is "ExtraBackup: " followed by the progress message.
            Assert.Equal("ExtraBackup: Compressing: 42.00%", tray.Icon.Text);
            Write(EBEvents.Task_Zipping_Progress, EventType.Positive, "Compressing a very long name that does not fit: 43.00%", 43);
            // A message too long for the tooltip is cut and ended with "...", here 50 characters
            // in all.
            Assert.Equal("ExtraBackup: Compressing a very long name that ...", tray.Icon.Text);

            Write(EBEvents.Task_Completed, EventType.Positive, "done");
            // Task_Completed stops the animation and restores the plain tooltip.
            Assert.False(form.Animation);
            Assert.Equal("ExtraBackup", tray.Icon.Text);
            // Ticks after the stop must leave the icon at the idle shade.
            Tray.Call(form, "tAnimation_Tick", form, EventArgs.Empty);
            Tray.Call(form, "tAnimation_Tick", form, EventArgs.Empty);
            Assert.Equal(0xc0, Tray.Shade(tray.Icon.Icon));
        }

        [Fact]
        public void MenuStartsTheInterfaceOrFiresAbout()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(folder, "ExtraBackup.exe");
            // The copied program writes one line per launch with its arguments, which is how the
            // test sees what the menu started.
            string started = Path.Combine(folder, Program.Started);
            // Starts with no interface program and no record of earlier launches.
            File.Delete(exe);
            File.Delete(started);
            var open = (ToolStripMenuItem)Tray.Field(tray.Form, "openInterfaceToolStripMenuItem");
            var about = (ToolStripMenuItem)Tray.Field(tray.Form, "aboutToolStripMenuItem");
            int abouts = 0;
            // abouts counts each raising of About; it must stay 0 until the interface's mutex is
            // held.
            new ExtraBackUpService().About += () => abouts++;
            try
            {
                // Without the interface program nothing happens.
                open.PerformClick();
                about.PerformClick();
                // Waits a second so that a launch, had one happened, would have written its
                // record.
                Thread.Sleep(1000);
                Assert.False(File.Exists(started));

                // The test assembly is copied in as the interface program, so clicks start a
                // process that records its arguments.
                File.Copy(typeof(Program).Assembly.Location, exe);
                open.PerformClick();
                Assert.Equal(new[] { "" }, WaitForLines(started, 1));
                about.PerformClick();
                Assert.Equal(new[] { "", "-about" }, WaitForLines(started, 2));
                Assert.Equal(0, abouts);

                // While the interface holds its mutex, About opens it and asks it for its about box.
                using (var mutex = new Mutex(true, ConstantsSystem.MUTEX_INTERFACE))
                {
                    about.PerformClick();
                    Assert.Equal(new[] { "", "-about", "" }, WaitForLines(started, 3));
                    Assert.Equal(1, abouts);
                }
            }
            finally
            {
                File.Delete(exe);
                File.Delete(started);
            }
        }

        /// <summary>
        /// Polls every 100 ms for up to 30 s until the file holds at least count lines; on timeout
        /// it returns what it has, or an empty array, so a short result fails the caller's
        /// assertion instead of throwing.
        /// </summary>
        private static string[] WaitForLines(string path, int count)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);
                    if (lines.Length >= count)
                        return lines;
                }
                Thread.Sleep(100);
            }
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void LanguageFileTranslatesTheTrayMenu()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Each line maps FormName.controlName to its text; Empty.lng is loaded afterwards to
            // set the translation back.
            File.WriteAllText(Path.Combine(folder, "Deutsch.lng"), "frmExtra.openInterfaceToolStripMenuItem = Öffnen\nfrmExtra.aboutToolStripMenuItem = Über ExtraBackup...\n");
            File.WriteAllText(Path.Combine(folder, "Empty.lng"), "");
            // A separate form is made so the shared fixture form keeps its English menu.
            var form = new WindowsFormsApplication1.frmExtra();
            try
            {
                Settings.pLanguage = "Deutsch";
                Translator.LoadTranslationFromFile();
                Translator.TranslateForm(form);
                var menu = ((NotifyIcon)Tray.Field(form, "notifyEB")).ContextMenuStrip;
                Assert.Equal(new[] { "Öffnen", "", "Über ExtraBackup..." }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            }
            finally
            {
                Tray.Close(form);
                // The empty language file is loaded before the setting returns to the default, so
                // forms made later are not translated from Deutsch.lng.
                Settings.pLanguage = "Empty";
                Translator.LoadTranslationFromFile();
                Settings.pLanguage = "English (Default)";
                Settings.settingsKey.Flush();
            }
        }
    }
}
