/*
 * End-to-end tests of the backup service. Each test writes a task's settings with TestRegistry and
 * starts it through fixture.Service. It then reads the NotifyInfo messages that fixture.Sink
 * gathered for that task ID. It checks those messages against the archives left in a local folder
 * or in the root of a local FtpServer, and against the service's catalogue from GetFiles. Runs of
 * the same task are spaced by sleeps of 1100 ms because archive names change only once a second.
 * The queue test drives AddTask, RemoveTaskFromQueue, StopTask and StopTasks through the service
 * while a task stalls between FTP connection tries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using NORREMEX.ExtraBackup.Common;
using Xunit;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so no other test in the "service"
    /// collection shares the single task queue while these tests run.
    /// </summary>
    [Collection("service")]
    public class BackupTests
    {
        private readonly ServiceFixture fixture;
        private static readonly Constants Text = new Constants();

        public BackupTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The count taken before starting is handed to WaitForEnd, so that a task run several
        /// times yields only the messages of this run.
        /// </summary>
        private List<NotifyInfo> Run(long id)
        {
            int from = fixture.Sink.For(id).Count;
            fixture.Service.ExecuteTask(id);
            return fixture.Sink.WaitForEnd(id, from);
        }

        /// <summary>
        /// The settings alternate names and values. The pause of 1 is in seconds, as the queue
        /// test's 60 shows. With 2 connection tries, the closed-port case expects two FTP_Retry
        /// messages and at least two seconds.
        /// </summary>
        private static object[] FtpTask(string src, int port, string password, string path)
        {
            return new object[] { "TaskSourceList", src, "Task_destination", "FTP", "Task_destinationFTPAddr", "127.0.0.1",
                "Task_destinationFTPPort", port, "Task_destinationFTPLogin", FtpServer.User, "Task_destinationFTPPass", password,
                "Task_destinationFTPPath", path, "Task_destinationFTPAdvProxiNumberConnect", 2, "Task_destinationFTPAdvProxiPause", 1,
                "Task_destinationFTPAdvProxiTimeout", 10, "CheckBackup", "True" };
        }

        [Fact]
        public void CompressPasswordEncryptsTheArchive()
        {
            string src = TestRegistry.NewFolder();
            File.WriteAllText(Path.Combine(src, "secret.txt"), "top secret");
            string dest = TestRegistry.NewFolder();
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", dest, "TaskCompressPassword", "pa55").Dispose();

            // Task_Completed is the last message only when the task's thread returned true,
            // because Worker.Run writes it after the thread has ended.
            Assert.Equal(EBEvents.Task_Completed, Run(id).Last().Event);

            using (ZipFile zip = ZipFile.Read(Directory.GetFiles(dest).Single()))
            {
                ZipEntry entry = zip.Entries.Single(e => !e.IsDirectory);
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, entry.Encryption);
                Assert.Throws<BadPasswordException>(() => entry.ExtractWithPassword(new MemoryStream(), "wrong"));
                // Extracting without any password must fail as well. ThrowsAny accepts any
                // exception type, since the test only checks that the content cannot be read.
                Assert.ThrowsAny<Exception>(() => entry.Extract(new MemoryStream()));
                var content = new MemoryStream();
                entry.ExtractWithPassword(content, "pa55");
                Assert.Equal("top secret", System.Text.Encoding.UTF8.GetString(content.ToArray()));
            }
        }

        [Fact]
        public void LaterRunsBackUpOnlyChangedFiles()
        {
            string src = TestRegistry.NewFolder();
            string a = TestRegistry.WriteFile(src, "a.txt", 10);
            string b = TestRegistry.WriteFile(src, "b.txt", 20);
            string dest = TestRegistry.NewFolder();
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", dest).Dispose();
            Run(id);

            // Archive names have one-second resolution.
            Thread.Sleep(1100);
            File.WriteAllText(b, "changed");
            // Moving b's write time a minute ahead makes it differ from the time the first run
            // recorded, even if the new write lands within the same clock tick.
            File.SetLastWriteTime(b, DateTime.Now.AddMinutes(1));
            var second = Run(id);
            // Only b is listed, so the file-list message carries the count 1 instead of 2.
            Assert.Contains(second, m => m.Message == string.Format(Text.Task_Generating_Filelist_Completed, 1));
            Assert.Equal(2, Directory.GetFiles(dest).Length);
            // Max picks the path that sorts last, which the test takes to be the second run's
            // archive.
            using (ZipFile zip = ZipFile.Read(Directory.GetFiles(dest).Max()))
                Assert.Equal(new[] { "b.txt" }, zip.Entries.Where(e => !e.IsDirectory).Select(e => Path.GetFileName(e.FileName)));
            // Three catalogue records: a and b from the first archive plus the new version of b
            // from the second.
            Assert.Equal(3, fixture.Service.GetFiles(id).Count);

            Thread.Sleep(1100);
            var third = Run(id);
            // Nothing changed since the second run, so the task still completes, but no third
            // archive is written and the folder keeps 2 files.
            Assert.Contains(third, m => m.Message == Text.Task_Real_Nothing_To_Do);
            Assert.Equal(EBEvents.Task_Completed, third.Last().Event);
            Assert.Equal(2, Directory.GetFiles(dest).Length);
        }

        [Fact]
        public void IdentityCheckForgetsADeletedArchiveAndBacksUpEverything()
        {
            string src = TestRegistry.NewFolder();
            TestRegistry.WriteFile(src, "a.txt", 10);
            TestRegistry.WriteFile(src, "b.txt", 20);
            string dest = TestRegistry.NewFolder();
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", dest, "CheckBackup", "True").Dispose();
            Run(id);
            string first = Directory.GetFiles(dest).Single();
            File.Delete(first);

            Thread.Sleep(1100);
            var messages = Run(id);

            // With CheckBackup on, the second run reports the deleted archive as a warning that
            // names its path, instead of failing.
            Assert.Contains(messages, m => m.Event == EBEvents.ErrorCopyBackupNotFound && m.Type == EventType.Warnings && m.Message.Contains(first));
            Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
            using (ZipFile zip = ZipFile.Read(Directory.GetFiles(dest).Single()))
                Assert.Equal(2, zip.Entries.Count(e => !e.IsDirectory));
            // Two records, not four, means the catalogue dropped the deleted archive's files
            // before both were backed up again.
            Assert.Equal(2, fixture.Service.GetFiles(id).Count);
        }

        [Fact]
        public void FtpDestinationUploadsChecksAndReportsFailures()
        {
            string src = TestRegistry.NewFolder();
            // 200000 bytes of varying values give an upload for which a Task_Copy message with
            // progress above zero is expected.
            File.WriteAllBytes(Path.Combine(src, "a.bin"), Enumerable.Range(0, 200000).Select(i => (byte)(i * 7919 % 251)).ToArray());
            using (var server = new FtpServer())
            {
                long id = ServiceFixture.NewTaskID();
                TestRegistry.WriteTask(id, FtpTask(src, server.Port, FtpServer.Password, "/backups/eb")).Dispose();
                var messages = Run(id);
                Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
                Assert.Contains(messages, m => m.Event == EBEvents.Task_Copy && m.StateComplited > 0);
                // The remote path /backups/eb maps to a folder under the server's root on disk.
                string uploaded = Directory.GetFiles(Path.Combine(server.Root, "backups", "eb")).Single();
                using (ZipFile zip = ZipFile.Read(uploaded))
                    Assert.Single(zip.Entries.Where(e => !e.IsDirectory));

                // The identity check finds the archive gone from the server.
                File.Delete(uploaded);
                Thread.Sleep(1100);
                messages = Run(id);
                Assert.Contains(messages, m => m.Event == EBEvents.ErrorCopyBackupNotFound && m.Message.Contains(Path.GetFileName(uploaded)));
                // One archive on the server and one catalogue record again: the lost archive's
                // record is dropped and a.bin is uploaded anew.
                Assert.Single(Directory.GetFiles(Path.Combine(server.Root, "backups", "eb")));
                Assert.Single(fixture.Service.GetFiles(id));

                long wrong = ServiceFixture.NewTaskID();
                // Only the password differs, so the server refuses the login and the task must end
                // with fails and report WrongLoginPassword.
                TestRegistry.WriteTask(wrong, FtpTask(src, server.Port, "bad", "/other")).Dispose();
                messages = Run(wrong);
                Assert.Contains(messages, m => m.Event == EBEvents.WrongLoginPassword && m.Message == Text.Error_WrongLoginPassword);
                Assert.Equal(EBEvents.Task_CompitedWithFails, messages.Last().Event);
            }

            long closed = ServiceFixture.NewTaskID();
            // FreePort gives a port with no listener, so every connection try fails. Two tries
            // with a 1-second pause take at least 2 seconds.
            TestRegistry.WriteTask(closed, FtpTask(src, FtpServer.FreePort(), FtpServer.Password, "/x")).Dispose();
            DateTime start = DateTime.Now;
            var failed = Run(closed);
            Assert.Equal(2, failed.Count(m => m.Event == EBEvents.FTP_Retry));
            Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(2));
            Assert.Contains(failed, m => m.Event == EBEvents.ConnectFail && m.Message == Text.Error_Connection);
            Assert.Equal(EBEvents.Task_CompitedWithFails, failed.Last().Event);
        }

        [Fact]
        public void RemovableDestinationWithoutItsDriveReportsDiskNotFound()
        {
            string src = TestRegistry.NewFolder();
            TestRegistry.WriteFile(src, "a.txt", 10);
            long id = ServiceFixture.NewTaskID();
            // No drive carries this volume label, so the destination cannot be found before any
            // file is written.
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destination", "Removable", "DR_VolumeLabel", "NO-SUCH-DRIVE",
                "DR_DestinationFolder", @"E:\Backups").Dispose();

            var messages = Run(id);

            Assert.Contains(messages, m => m.Type == EventType.Error && m.Message == Text.Removable_Disk_Not_Found);
            Assert.Equal(EBEvents.Task_CompitedWithFails, messages.Last().Event);
        }

        [Fact]
        public void QueueCanBeListedTrimmedAndStopped()
        {
            string src = TestRegistry.NewFolder();
            TestRegistry.WriteFile(src, "a.txt", 10);
            // Each task gets its own unused port. CheckBackup is turned off for all of them.
            long[] ids = Enumerable.Range(0, 4).Select(i => ServiceFixture.NewTaskID()).ToArray();
            foreach (long id in ids)
            {
                // Each waits a minute between its connection tries to a port where nobody listens.
                var settings = FtpTask(src, FtpServer.FreePort(), FtpServer.Password, "/x").ToList();
                settings.AddRange(new object[] { "Task_destinationFTPAdvProxiPause", 60, "CheckBackup", "False" });
                TestRegistry.WriteTask(id, settings.ToArray()).Dispose();
            }

            fixture.Service.ExecuteTask(ids[0]);
            // Waiting for the first FTP_Retry makes sure ids[0] is running and sits in its
            // minute-long pause while the other three are queued behind it.
            fixture.Sink.WaitFor(ids[0], EBEvents.FTP_Retry);
            fixture.Service.ExecuteTask(ids[1]);
            fixture.Service.ExecuteTask(ids[2]);
            fixture.Service.ExecuteTask(ids[3]);

            // The queue keeps the order of ExecuteTask calls and excludes the running task.
            Assert.Equal(ids.Skip(1), fixture.Service.GetTasksInQueue());
            bool isRestore;
            Assert.Equal(ids[0], fixture.Service.GetExecutingTask(out isRestore));
            Assert.False(isRestore);

            fixture.Service.RemoveTaskFromQueue(ids[1]);
            fixture.Sink.WaitFor(ids[1], EBEvents.Task_Remove_From_Queue);
            Assert.Equal(ids.Skip(2), fixture.Service.GetTasksInQueue());

            // Aborting ids[0] lets Worker.Run start the next queued task, which is ids[2] because
            // ids[1] was removed.
            fixture.Service.StopTask(ids[0]);
            fixture.Sink.WaitFor(ids[0], EBEvents.Task_Aborted);
            fixture.Sink.WaitFor(ids[2], EBEvents.Task_Started);
            // StopTasks first removes ids[3] from the queue and then aborts the running ids[2], so
            // ids[3] never starts.
            fixture.Service.StopTasks(new List<long> { ids[2], ids[3] });
            fixture.Sink.WaitFor(ids[2], EBEvents.Task_Aborted);
            fixture.Sink.WaitFor(ids[3], EBEvents.Task_Remove_From_Queue);

            Assert.Empty(fixture.Service.GetTasksInQueue());
            Assert.DoesNotContain(fixture.Sink.For(ids[1]), m => m.Event == EBEvents.Task_Started);
            Assert.DoesNotContain(fixture.Sink.For(ids[3]), m => m.Event == EBEvents.Task_Started);
            fixture.Sink.WaitForEnd(ids[2]);
            // Worker.Run clears the current task only after writing the end messages, so the test
            // polls for up to 10 seconds until no task is reported as executing.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (fixture.Service.GetExecutingTask(out isRestore) != 0 && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.Equal(0, fixture.Service.GetExecutingTask(out isRestore));
        }
    }
}
