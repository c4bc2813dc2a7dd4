/*
 * Runs the backup service end to end through the shared ServiceFixture, which supplies a running
 * process, its captured output, a service object to call and a message sink. Each test writes a
 * task into the registry under a fresh ID. It then starts the task either through the service
 * object or by launching the program with the ID, and waits on the sink for that task's messages.
 * Results are then checked in the destination folder and the file catalogue. Tests in the same
 * collection share one process, so each uses its own task ID and reads sink messages from an
 * offset when a task runs more than once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using NORREMEX.ExtraBackup.Common;
using Xunit;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// Shares the ServiceFixture with TriggerTests through the "service" collection, so xUnit runs
    /// these classes one after another against the same process.
    /// </summary>
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture fixture;

        public ServiceTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ProgramStartsAndOpensItsChannel()
        {
            bool isRestore;
            // Any answer through fixture.Service shows the channel is open; neither the returned
            // value nor isRestore is checked.
            fixture.Service.GetExecutingTask(out isRestore);
            Assert.NotNull(fixture.Service.GetTasksInQueue());
            Assert.False(fixture.Process.HasExited);
            // The captured output is the failure message, so a startup exception shows in the test
            // report.
            Assert.True(!fixture.Output.Contains("Exception"), fixture.Output);
        }

        [Fact]
        public void ExecuteTaskBacksUpToAFolderAndCataloguesTheFiles()
        {
            string src = TestRegistry.NewFolder();
            string a = TestRegistry.WriteFile(src, "a.txt", 100);
            string b = TestRegistry.WriteFile(src, Path.Combine("sub", "b.bin"), 2500);
            string dest = TestRegistry.NewFolder();
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", dest).Dispose();

            fixture.Service.ExecuteTask(id);
            // Collects this task's messages from the sink in order; the assertions below expect
            // queueing first and completion last.
            var messages = fixture.Sink.WaitForEnd(id);

            Assert.Equal(EBEvents.Task_Add_To_Queue, messages.First().Event);
            Assert.Contains(messages, m => m.Event == EBEvents.Task_Started);
            Assert.Contains(messages, m => m.Event == EBEvents.Task_Writing_Database);
            Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
            // Single() fails unless the task wrote exactly one file, the archive, into the empty
            // destination; folder entries such as sub are not counted among the archived files.
            string zip = Directory.GetFiles(dest).Single();
            using (ZipFile archive = ZipFile.Read(zip))
                Assert.Equal(2, archive.Entries.Count(e => !e.IsDirectory));

            var files = fixture.Service.GetFiles(id).OrderBy(f => f.Name).ToList();
            // Catalogue names are the full source paths that WriteFile returned; sorting by name
            // puts a.txt before sub/b.bin.
            Assert.Equal(new[] { a, b }, files.Select(f => f.Name));
            Assert.Equal(new long[] { 100, 2500 }, files.Select(f => f.FileSize));
            // BackupDate must lie within five minutes of the local time now, so it is stamped when
            // the task runs.
            Assert.All(files, f => Assert.True((DateTime.Now - f.BackupDate).TotalMinutes < 5));
        }

        [Fact]
        public void ProgramWithATaskIDQueuesItInTheRunningProgram()
        {
            string src = TestRegistry.NewFolder();
            TestRegistry.WriteFile(src, "c.txt", 10);
            string dest = TestRegistry.NewFolder();
            long id = ServiceFixture.NewTaskID();
            TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destinationLocalPath", dest).Dispose();

            // A second copy of the program gets the task ID as its only argument; it must exit
            // with 0 within 60 s while the task itself runs in the fixture's process.
            var sender = fixture.Start(fixture.Exe, id.ToString());
            Assert.True(sender.WaitForExit(60000));
            Assert.Equal(0, sender.ExitCode);

            Assert.Equal(EBEvents.Task_Completed, fixture.Sink.WaitForEnd(id).Last().Event);
            Assert.Single(Directory.GetFiles(dest));

            // Sent twice from one process, the task runs twice.
            int from = fixture.Sink.For(id).Count;
            NORREMEX.ExtraBackup.Service.Remoting.SendTask(id);
            NORREMEX.ExtraBackup.Service.Remoting.SendTask(id);
            var first = fixture.Sink.WaitForEnd(id, from);
            // Steps past the first run: if from is 10 and the first Task_Completed is at index 3
            // of first, next is 14, where the second run's messages start.
            int next = from + first.FindIndex(m => m.Event == EBEvents.Task_Completed) + 1;
            Assert.Equal(EBEvents.Task_Completed, fixture.Sink.WaitForEnd(id, next).Last().Event);
        }
    }
}
