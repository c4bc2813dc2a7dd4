/*
 * Tests what starts or follows a task without a direct call: file changes in watched source
 * folders, the alert e-mail on completion, and a service started in another language. Watching is
 * set per task in the registry and applied by ChangeTaskWather; the tests then change files and
 * count Task_Triggered in the shared sink to see how often the watcher queued the task. Sink reads
 * start from an offset when an ID runs more than once, so earlier runs are not mixed in. Fixed
 * sleeps give the watcher time to start and its delay time to pass before counts are checked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NORREMEX.ExtraBackup.Common;
using Xunit;

namespace ExtraBackup.Tests
{
    [Collection("service")]
    public class TriggerTests
    {
        private readonly ServiceFixture fixture;

        public TriggerTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Counts one event over all of this task's messages, not from an offset.
        /// </summary>
        private int Count(long id, EBEvents ev)
        {
            return fixture.Sink.For(id).Count(m => m.Event == ev);
        }

        [Fact]
        public void ChangedSourcesQueueTheWatchedTaskOnceAfterItsDelay()
        {
            string src = TestRegistry.NewFolder();
            TestRegistry.WriteFile(src, "a.txt", 5);
            string moved = TestRegistry.NewFolder();
            TestRegistry.WriteFile(moved, "m.txt", 5);
            string dest = TestRegistry.NewFolder();
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", dest,
                "CheckFileSystemWatcher", "True", "TimeWorkFileSystemWatcher", 2).Dispose();
            fixture.Service.ChangeTaskWather(id);
            // Gives the watcher a second to start before files change.
            Thread.Sleep(1000);

            var watch = Stopwatch.StartNew();
            // Three changes within the delay must lead to a single trigger.
            for (int i = 0; i < 3; i++)
                TestRegistry.WriteFile(src, "new" + i + ".txt", 5);
            var messages = fixture.Sink.WaitForEnd(id);
            // On failure the message lists each message's time and event next to the start time.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2), watch.Elapsed + "\n" + string.Join("\n", messages.Select(m => m.DateCreated.ToString("HH:mm:ss.fff") + " " + m.Event)) + "\nstart " + DateTime.Now.Subtract(watch.Elapsed).ToString("HH:mm:ss.fff"));
            Assert.Equal(EBEvents.Task_Triggered, messages.First().Event);
            Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
            // Waits past another delay so that a late second trigger would be counted.
            Thread.Sleep(3000);
            Assert.Equal(1, Count(id, EBEvents.Task_Triggered));
            Assert.Single(Directory.GetFiles(dest));

            // The task now watches another folder.
            using (RegistryKey key = TestRegistry.WriteTask(id, "TaskSourceList", moved, "Task_destinationLocalPath", dest,
                "CheckFileSystemWatcher", "True", "TimeWorkFileSystemWatcher", 1))
            { }
            fixture.Service.ChangeTaskWather(id);
            Thread.Sleep(1000);
            int from = fixture.Sink.For(id).Count;
            // A change in the old folder must no longer trigger the task.
            File.WriteAllText(Path.Combine(src, "a.txt"), "old folder");
            Thread.Sleep(3000);
            Assert.Equal(1, Count(id, EBEvents.Task_Triggered));
            File.WriteAllText(Path.Combine(moved, "m.txt"), "new folder");
            Assert.Equal(EBEvents.Task_Completed, fixture.Sink.WaitForEnd(id, from).Last().Event);
            Assert.Equal(2, Count(id, EBEvents.Task_Triggered));

            // Watching is switched off.
            TestRegistry.WriteTask(id, "TaskSourceList", moved, "Task_destinationLocalPath", dest).Dispose();
            fixture.Service.ChangeTaskWather(id);
            Thread.Sleep(1000);
            File.WriteAllText(Path.Combine(moved, "m.txt"), "not watched");
            Thread.Sleep(3000);
            Assert.Equal(2, Count(id, EBEvents.Task_Triggered));
        }

        [Fact]
        public void WatchingSourcesDoesNotKeepTheProgramRunning()
        {
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", TestRegistry.NewFolder(), "CheckFileSystemWatcher", "True").Dispose();
            // Runs the test assembly under mono with "watch" and the ID; it prints "watching" once
            // set up and must then exit on its own within 20 s.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" watch " + id)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                Assert.Equal("watching", process.StandardOutput.ReadLine());
                bool ended = process.WaitForExit(20000);
                if (!ended)
                    process.Kill();
                Assert.True(ended);
            }
        }

        [Fact]
        public void AlertEmailCarriesTheDetailedLogAndReportsItsSending()
        {
            // FreePort supplies an unused local port for the mail server.
            int port = FtpServer.FreePort();
            var mails = new List<string>();
            // Python's smtpd DebuggingServer prints each received message to standard output,
            // which is collected line by line into mails.
            var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The handler runs on another thread, so mails is locked for every access.
            smtp.OutputDataReceived += (s, e) => { if (e.Data != null) lock (mails) mails.Add(e.Data); };
            smtp.BeginOutputReadLine();
            // Standard error is read too, so its pipe is drained and the server does not stall on
            // it.
            smtp.BeginErrorReadLine();
            try
            {
                // Alerts are keyed by event name; only Task_Completed sends mail here.
                using (RegistryKey key = Settings.masterKey.CreateSubKey(@"Alerts\Task_Completed"))
                    key.SetValue("SendEmail", "True");
                using (RegistryKey key = Settings.masterKey.CreateSubKey("Email"))
                {
                    key.SetValue("From", "service@localhost");
                    key.SetValue("To", "admin@localhost");
                    key.SetValue("Subject", "Backup report");
                    key.SetValue("SMTPServer", "127.0.0.1");
                    key.SetValue("Port", port);
                }
                // Gives the server a second to start listening.
                Thread.Sleep(1000);
                string src = TestRegistry.NewFolder();
                TestRegistry.WriteFile(src, "a.txt", 5);
                long id = ServiceFixture.NewTaskID();
                TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", TestRegistry.NewFolder()).Dispose();

                fixture.Service.ExecuteTask(id);
                fixture.Sink.WaitForEnd(id);
                // The sending of the alert is reported under task 0, not under the task's ID.
                fixture.Sink.WaitFor(0, EBEvents.OnEmail_Sent);
                string mail;
                lock (mails) mail = string.Join("\n", mails);
                Assert.Contains("Subject: Backup report", mail);
                Assert.Contains("Detailed log:", mail);
                // The body carries the detailed log, one line per message of the run.
                Assert.Contains(" - The task started.", mail);
                Assert.Contains(" - The task completed.", mail);

                // With the server stopped, the next run's e-mail must fail and be reported as an
                // error under task 0.
                smtp.Kill();
                smtp.WaitForExit();
                // Offsets for task 0 and the task, so only the second run's messages are waited
                // on.
                int from = fixture.Sink.For(0).Count;
                int fromTask = fixture.Sink.For(id).Count;
                fixture.Service.ExecuteTask(id);
                fixture.Sink.WaitForEnd(id, fromTask);
                var failed = fixture.Sink.WaitFor(0, EBEvents.Exception_AlertEventSendEmail, from);
                Assert.Contains(failed, m => m.Event == EBEvents.Exception_AlertEventSendEmail && m.Type == EventType.Error);
            }
            finally
            {
                if (!smtp.HasExited)
                    smtp.Kill();
                // Removes the alert and e-mail settings, without failing if missing, so later
                // tasks send no mail.
                Settings.masterKey.DeleteSubKeyTree("Alerts", false);
                Settings.masterKey.DeleteSubKeyTree("Email", false);
            }
        }
    }

    /// <summary>
    /// Uses its own collection and GermanServiceFixture, apart from the "service" collection above.
    /// </summary>
    [Collection("german service")]
    public class LanguageTests
    {
        private readonly GermanServiceFixture fixture;

        public LanguageTests(GermanServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ProgramStartedInAnotherLanguageReportsInIt()
        {
            string src = TestRegistry.NewFolder();
            TestRegistry.WriteFile(src, "a.txt", 5);
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", TestRegistry.NewFolder()).Dispose();

            fixture.Service.ExecuteTask(id);
            var messages = fixture.Sink.WaitForEnd(id);

            // Start and end messages are expected in German.
            Assert.Contains(messages, m => m.Event == EBEvents.Task_Started && m.Message == "Aufgabe gestartet.");
            Assert.Equal("Aufgabe beendet.", messages.Last().Message);
            // The compression message is expected in English, as the service reports it in this
            // language.
            Assert.Contains(messages, m => m.Message == "Compressing files...");
        }
    }
}
