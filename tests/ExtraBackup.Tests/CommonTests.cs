using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using NORREMEX.ExtraBackup.Common;
using Xunit;

namespace ExtraBackup.Tests
{
    public class CommonTests
    {
        [Fact]
        public void LoadTranslationFromFileTranslatesTheConstants()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Translation file format: a [Constants] section, then lines of the form
            // Constants.Name = text. The files are written next to the test assembly.
            File.WriteAllText(Path.Combine(folder, "Deutsch.lng"), "[Constants]\nConstants.Task_Zipping = Dateien werden gepackt...\n");
            File.WriteAllText(Path.Combine(folder, "Empty.lng"), "");
            try
            {
                // The default language gives the built-in English texts.
                Settings.pLanguage = Translator.Constant.Settings_LNGDef;
                Translator.LoadTranslationFromFile();
                Assert.Equal("Compressing files...", Translator.Constant.Task_Zipping);

                Settings.pLanguage = "Deutsch";
                Translator.LoadTranslationFromFile();
                Assert.Equal("Dateien werden gepackt...", Translator.Constant.Task_Zipping);
                // A constant that the file leaves out keeps its English text.
                Assert.Equal("Connection established.", Translator.Constant.Connection_Established);
            }
            finally
            {
                Settings.pLanguage = "Empty";
                Translator.LoadTranslationFromFile();
                Settings.pLanguage = "English (Default)";
                Settings.settingsKey.Flush();
            }
        }

        [Fact]
        public void SettingsSaveThenLoadKeepsTheSettings()
        {
            Settings.pLoad = true;
            Settings.pShowSplash = false;
            Settings.pShowTimeSplash = 7;
            Settings.pConfirmShutDown = false;
            Settings.Save();

            // The values are changed in memory so that Load has to bring back the saved ones.
            Settings.pShowSplash = true;
            Settings.pShowTimeSplash = 3;
            Settings.pConfirmShutDown = true;
            Assert.True(Settings.Load());

            Assert.False(Settings.pShowSplash);
            Assert.Equal(7, Settings.pShowTimeSplash);
            Assert.False(Settings.pConfirmShutDown);

            Settings.pLoad = false;
            Settings.Save();
            Settings.settingsKey.Flush();
            // Once pLoad is saved as false, Load reports false.
            Assert.False(Settings.Load());
        }

        [Fact]
        public void KeyVerifyCountsTheTrialAndRefusesKeys()
        {
            // Passing false means no exception is thrown when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\uses", false);
            // DemoNDay is static, so it is reset before each new KeyVerify.
            KeyVerify.DemoNDay = KeyVerify.DemoNDaY;
            Assert.Equal(1, new KeyVerify().IsRegistered());

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\uses"))
                key.SetValue("eDATA", DateTime.Now.AddDays(-31));
            KeyVerify.DemoNDay = KeyVerify.DemoNDaY;
            Assert.Equal(2, new KeyVerify().IsRegistered());

            // EnterKey refuses even a value that JPHash accepts below.
            Assert.False(new KeyVerify().EnterKey("f877c427dc751a57bddd932bef87fed1"));
        }

        [Fact]
        public void JPHashAcceptsOnlyListedValues()
        {
            JPHash hash = new JPHash();
            // Surrounding whitespace and letter case are ignored.
            Assert.True(hash.getHash(" F877C427dc751a57bddd932bef87fed1\t"));
            Assert.True(hash.getHash("652977b60e8e8ac1fe20d5556cfcec92"));
            // A value one character short, blanks, and null are all refused.
            Assert.False(hash.getHash("f877c427dc751a57bddd932bef87fed"));
            Assert.False(hash.getHash("   "));
            Assert.False(hash.getHash(null));
        }

        [Fact]
        public void RegisterChannelIsReachedFromAnotherProcess()
        {
            string name = "eb-test-" + Guid.NewGuid().ToString("N");
            // The program is started under mono in echo mode, serving on the given channel name.
            // It prints "ready" once it can be reached.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" echo " + name)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process server = Process.Start(start))
            {
                try
                {
                    Assert.Equal("ready", server.StandardOutput.ReadLine());
                    // The client registers its own channel under a unique name.
                    Channels.RegisterChannel("eb-test-client-" + Guid.NewGuid().ToString("N"));
                    var echo = (ProcessEcho)Activator.GetObject(typeof(ProcessEcho), "ipc://" + name + "/echo");
                    Assert.Equal(server.Id, echo.ProcessId());
                }
                finally
                {
                    // The echo process's input is closed, then it gets up to 10 seconds to exit
                    // before it is killed.
                    server.StandardInput.Close();
                    if (!server.WaitForExit(10000))
                        server.Kill();
                }
            }
        }
    }
}
