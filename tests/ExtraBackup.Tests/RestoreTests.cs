using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NORREMEX.ExtraBackup.Common;
using Xunit;

namespace ExtraBackup.Tests
{
    [Collection("service")]
    public class RestoreTests
    {
        private readonly ServiceFixture fixture;

        public RestoreTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The sleep lets the next backup's archive get a distinct name.
        /// </summary>
        private List<NotifyInfo> BackUp(long id)
        {
            int from = fixture.Sink.For(id).Count;
            fixture.Service.ExecuteTask(id);
            var messages = fixture.Sink.WaitForEnd(id, from);
            Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
            // Archive names have one-second resolution.
            Thread.Sleep(1100);
            return messages;
        }

        private List<NotifyInfo> Restore(long id, RestoreDestination destination, string folder, bool overwrite, params FileData[] files)
        {
            return Restore(new RestoreOptions()
            {
                TaskID = id,
                Destination = destination,
                DestinationFolder = folder,
                OverwriteExisting = overwrite,
                FilesToRestore = files.Select(f => f.ID).ToList()
            });
        }

        private List<NotifyInfo> Restore(RestoreOptions options)
        {
            int from = fixture.Sink.For(options.TaskID).Count;
            fixture.Service.CreateRestoreTask(options);
            return fixture.Sink.WaitForEnd(options.TaskID, from);
        }

        private long HardDriveTask(string src, out string dest, params object[] more)
        {
            long id = ServiceFixture.NewTaskID();
            dest = TestRegistry.NewFolder();
            var values = new List<object> { "TaskSourceList", src, "Task_destinationLocalPath", dest };
            values.AddRange(more);
            TestRegistry.WriteTask(id, values.ToArray()).Dispose();
            return id;
        }

        /// <summary>
        /// Returns the newest catalogue entry for that full path.
        /// </summary>
        private FileData Catalogued(long id, string name)
        {
            return fixture.Service.GetFiles(id).Where(f => f.Name == name).OrderBy(f => f.BackupDate).Last();
        }

        [Fact]
        public void OriginalDestinationRestoresFromTwoArchives()
        {
            string src = TestRegistry.NewFolder();
            string a = Path.Combine(src, "a.txt");
            string b = Path.Combine(src, "sub", "b.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(b));
            File.WriteAllText(a, "a1");
            File.WriteAllText(b, "b1");
            string archives;
            long id = HardDriveTask(src, out archives);
            BackUp(id);
            File.WriteAllText(b, "b2");
            // The write time is set ahead so the second run sees b.txt as changed.
            File.SetLastWriteTime(b, DateTime.Now.AddMinutes(1));
            BackUp(id);
            FileData[] chosen = { Catalogued(id, a), Catalogued(id, b) };
            // a comes from the first archive and b from the second, so the restore reads two
            // archives.
            Assert.NotEqual(chosen[0].BackupDate, chosen[1].BackupDate);
            File.Delete(a);
            File.Delete(b);

            // With the original destination, the folder argument goes unused and files return to
            // their source paths.
            var messages = Restore(id, RestoreDestination.Original, "", false, chosen);

            Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
            Assert.True(messages.All(m => m.IsRestore));
            Assert.Equal("a1", File.ReadAllText(a));
            Assert.Equal("b2", File.ReadAllText(b));
        }

        [Fact]
        public void CustomDestinationKeepsTheFullPathWhenAsked()
        {
            string src = TestRegistry.NewFolder();
            string a = TestRegistry.WriteFile(src, Path.Combine("sub", "a.txt"), 5);
            string archives;
            long id = HardDriveTask(src, out archives);
            BackUp(id);
            string flat = TestRegistry.NewFolder();
            string full = TestRegistry.NewFolder();

            // Without KeepFullPath, only the file name is written, at the folder root.
            Restore(id, RestoreDestination.Custom, flat, false, Catalogued(id, a));
            Restore(new RestoreOptions()
            {
                TaskID = id, Destination = RestoreDestination.Custom, DestinationFolder = full, KeepFullPath = true,
                FilesToRestore = new List<long> { Catalogued(id, a).ID }
            });

            Assert.Equal(new[] { Path.Combine(flat, "a.txt") }, Directory.GetFiles(flat, "*", SearchOption.AllDirectories));
            // The source path is appended as a string: Path.Combine with a rooted second path
            // would drop the folder.
            Assert.Equal(new[] { full + a }, Directory.GetFiles(full, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void OverwritePromptAnswersDoWhatTheySay()
        {
            string src = TestRegistry.NewFolder();
            string[] names = Enumerable.Range(1, 6).Select(i => "f" + i + ".txt").ToArray();
            foreach (string name in names)
                File.WriteAllText(Path.Combine(src, name), "backup " + name);
            string archives;
            long id = HardDriveTask(src, out archives);
            BackUp(id);
            FileData[] files = names.Select(n => Catalogued(id, Path.Combine(src, n))).ToArray();
            string dest = TestRegistry.NewFolder();
            Func<string, string> read = n => File.ReadAllText(Path.Combine(dest, n));
            Action reset = () =>
            {
                foreach (string name in names)
                    File.WriteAllText(Path.Combine(dest, name), "local");
            };
            var asked = new List<string>();
            var answers = new Queue<OverwriteResponse>();
            // Each prompt is answered with the next queued response. A prompt beyond the queued
            // answers makes Dequeue throw.
            fixture.Sink.Overwrite = request =>
            {
                asked.Add(Path.GetFileName(request.FileName));
                fixture.Service.SetOverwriteResponse(answers.Dequeue());
            };

            reset();
            answers.Enqueue(new OverwriteResponse() { Status = OverwriteStatus.Skip });
            answers.Enqueue(new OverwriteResponse() { Status = OverwriteStatus.Rename, NewZipFileName = "renamed.txt" });
            answers.Enqueue(new OverwriteResponse() { Status = OverwriteStatus.OverWrite });
            answers.Enqueue(new OverwriteResponse() { Status = OverwriteStatus.SkipAll });
            // f6 is absent at the destination, so it is restored without a prompt.
            File.Delete(Path.Combine(dest, "f6.txt"));
            Restore(id, RestoreDestination.Custom, dest, false, files);
            // Prompts come for f1 to f4. SkipAll at f4 also keeps the local f5 without asking.
            Assert.Equal(names.Take(4), asked);
            Assert.Equal(new[] { "local", "local", "backup f3.txt", "local", "local", "backup f6.txt" }, names.Select(read));
            // Rename writes the backup copy under the new name and leaves the local f2 as it was.
            Assert.Equal("backup f2.txt", read("renamed.txt"));

            reset();
            asked.Clear();
            answers.Enqueue(new OverwriteResponse() { Status = OverwriteStatus.OverWriteAll });
            Restore(id, RestoreDestination.Custom, dest, false, files);
            // OverWriteAll at the first prompt answers all the rest.
            Assert.Equal(new[] { "f1.txt" }, asked);
            Assert.All(names, n => Assert.Equal("backup " + n, read(n)));

            reset();
            asked.Clear();
            answers.Enqueue(new OverwriteResponse() { Status = OverwriteStatus.Cancel });
            Restore(id, RestoreDestination.Custom, dest, false, files);
            // Cancel at the first prompt restores nothing.
            Assert.Equal(new[] { "f1.txt" }, asked);
            Assert.All(names, n => Assert.Equal("local", read(n)));

            reset();
            asked.Clear();
            // With overwrite set, nothing is asked.
            Restore(id, RestoreDestination.Custom, dest, true, files);
            Assert.Empty(asked);
            Assert.All(names, n => Assert.Equal("backup " + n, read(n)));

            // A damaged entry fails to extract and leaves the file it was to replace as it was.
            string zip = Directory.GetFiles(archives).Single();
            byte[] bytes = File.ReadAllBytes(zip);
            // This walks the ZIP local headers: each header is 30 bytes, with the name length at
            // offset 26, the extra length at 28 and the compressed size at 18. The first data byte
            // of f1.txt is flipped.
            for (int at = 0; ; )
            {
                int nameLength = BitConverter.ToUInt16(bytes, at + 26), extraLength = BitConverter.ToUInt16(bytes, at + 28);
                if (System.Text.Encoding.UTF8.GetString(bytes, at + 30, nameLength).EndsWith("f1.txt"))
                {
                    bytes[at + 30 + nameLength + extraLength] ^= 0xFF;
                    break;
                }
                at += 30 + nameLength + extraLength + BitConverter.ToInt32(bytes, at + 18);
            }
            File.WriteAllBytes(zip, bytes);
            reset();
            // Only f1 fails. The other entries are still restored.
            Assert.Contains(Restore(id, RestoreDestination.Custom, dest, true, files), m => m.Event == EBEvents.FailToRestoreFile);
            Assert.Equal("local", read("f1.txt"));
            Assert.Equal("backup f2.txt", read("f2.txt"));
        }

        [Fact]
        public void MissingArchivePromptTakesItsNewPlaceOrSkipsOrCancels()
        {
            string src = TestRegistry.NewFolder();
            string a = TestRegistry.WriteFile(src, "a.txt", 5);
            string archives;
            long id = HardDriveTask(src, out archives);
            BackUp(id);
            FileData file = Catalogued(id, a);
            string moved = Path.Combine(TestRegistry.NewFolder(), "moved.zip");
            // The archive is moved away so the restore cannot find it at its catalogued place.
            File.Move(Directory.GetFiles(archives).Single(), moved);
            string dest = TestRegistry.NewFolder();
            var asked = new List<NotFoundRequest>();
            var answer = new NotFoundResponce();
            var newNames = new Queue<string>();
            fixture.Sink.NotFound = request =>
            {
                asked.Add(request);
                if (newNames.Count > 0)
                    answer.NewFileName = newNames.Dequeue();
                fixture.Service.SetNotFoundResponse(answer);
            };

            // Skip gives MissingBackup. Cancel leaves the destination empty.
            answer.Status = NotFoundStatus.Skip;
            var messages = Restore(id, RestoreDestination.Custom, dest, false, file);
            Assert.Contains(messages, m => m.Event == EBEvents.MissingBackup);
            answer.Status = NotFoundStatus.Cancel;
            Restore(id, RestoreDestination.Custom, dest, false, file);
            Assert.Empty(Directory.GetFiles(dest));

            // A new place that is missing too is asked for again.
            answer.Status = NotFoundStatus.NewName;
            newNames.Enqueue(moved + ".gone");
            newNames.Enqueue(moved);
            messages = Restore(id, RestoreDestination.Custom, dest, false, file);
            Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
            Assert.Equal(new[] { Path.Combine(dest, "a.txt") }, Directory.GetFiles(dest));
            // There is one request per Skip and Cancel run, then two in the last run. The second
            // of those names the missing new place.
            Assert.Equal(4, asked.Count);
            Assert.Equal(moved + ".gone", asked[3].FileName);
            Assert.All(asked, r => Assert.Equal(id, r.TaskID));
        }

        [Fact]
        public void EncryptedArchiveRestoresWithTheTaskPassword()
        {
            string src = TestRegistry.NewFolder();
            string a = Path.Combine(src, "a.txt");
            File.WriteAllText(a, "secret text");
            string archives;
            long id = HardDriveTask(src, out archives, "TaskCompressPassword", "pa55");
            // Settings longer than 3000 characters are stored in two parts, which the restore joins.
            using (RegistryKey key = Settings.masterKey.OpenSubKey(@"Tasks\" + id, true))
                for (int i = 0; i < 5; i++)
                    TestRegistry.WriteFilter(key, i, "filter_type", "folder", "filter_enabled", "False", "folder_text", new string('x', 400));
            BackUp(id);
            string dest = TestRegistry.NewFolder();

            Assert.Equal(EBEvents.Task_Completed, Restore(id, RestoreDestination.Custom, dest, false, Catalogued(id, a)).Last().Event);
            Assert.Equal("secret text", File.ReadAllText(Path.Combine(dest, "a.txt")));
        }

        [Fact]
        public void FtpRestoreDownloadsAndAsksForANewLoginWhenRefused()
        {
            string src = TestRegistry.NewFolder();
            string a = Path.Combine(src, "a.txt");
            File.WriteAllText(a, "from ftp");
            long id = ServiceFixture.NewTaskID();
            string root;
            int port;
            using (var server = new FtpServer())
            {
                root = server.Root;
                // The port and root are kept so a second server can serve the same archive with
                // another password.
                port = server.Port;
                TestRegistry.WriteTask(id, "TaskSourceList", src, "Task_destination", "FTP", "Task_destinationFTPAddr", "127.0.0.1",
                    "Task_destinationFTPPort", port, "Task_destinationFTPLogin", FtpServer.User, "Task_destinationFTPPass", FtpServer.Password,
                    "Task_destinationFTPPath", "/eb", "Task_destinationFTPAdvProxiNumberConnect", 2, "Task_destinationFTPAdvProxiPause", 1).Dispose();
                BackUp(id);
                string dest = TestRegistry.NewFolder();

                var messages = Restore(id, RestoreDestination.Custom, dest, false, Catalogued(id, a));

                Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
                Assert.Contains(messages, m => m.Event == EBEvents.Task_Copy_Completed);
                Assert.Equal("from ftp", File.ReadAllText(Path.Combine(dest, "a.txt")));
            }

            // The server now takes another password than the one stored with the archive.
            using (var server = new FtpServer(port, root, "changed"))
            {
                var asked = new List<string>();
                bool accept = false;
                // Each refused login asks for new credentials. accept decides whether the answer
                // is used.
                fixture.Sink.FTPPassword = address =>
                {
                    asked.Add(address);
                    fixture.Service.SetNewFTPAuthentication(accept, FtpServer.User, "changed");
                };
                string refused = TestRegistry.NewFolder();
                var messages = Restore(id, RestoreDestination.Custom, refused, false, Catalogued(id, a));
                // A declined answer ends the restore with fails and writes nothing.
                Assert.Equal(EBEvents.Task_CompitedWithFails, messages.Last().Event);
                Assert.Contains(messages, m => m.Event == EBEvents.WrongLoginPassword);
                Assert.Empty(Directory.GetFiles(refused));

                accept = true;
                string dest = TestRegistry.NewFolder();
                messages = Restore(id, RestoreDestination.Custom, dest, false, Catalogued(id, a));
                Assert.Equal(EBEvents.Task_Completed, messages.Last().Event);
                Assert.Equal("from ftp", File.ReadAllText(Path.Combine(dest, "a.txt")));
                // One request per restore attempt, each naming the server address.
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.1" }, asked);
            }
        }
    }
}
