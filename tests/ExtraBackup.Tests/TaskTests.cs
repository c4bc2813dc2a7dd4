/*
 * Checks the Task and Filter classes without the running service. The tests load a task and its
 * numbered filters from the registry and choose files and paths from the source list. They also
 * round-trip a task through Serialize and DeSerialize and check the readable filter names.
 * Registry keys come from TestRegistry and files are made in fresh temporary folders, so expected
 * lists are built from the paths those helpers return and both sides are sorted before comparing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NORREMEX.ExtraBackup.Common;
using Xunit;

namespace ExtraBackup.Tests
{
    public class TaskTests
    {
        [Fact]
        public void LoadReadsSettingsAndGetFilesAppliesEachKindOfFilter()
        {
            string src = TestRegistry.NewFolder();
            // Matches *.doc and passes every exclude filter, so it is kept on the first load.
            string keep = TestRegistry.WriteFile(src, "keep.doc", 10);
            // Dropped by the *.txt exclude filter.
            string text = TestRegistry.WriteFile(src, "note.txt", 10);
            // Dropped by the exclude filter on folders named skipme.
            string inTmp = TestRegistry.WriteFile(src, Path.Combine("skipme", "a.doc"), 10);
            // 3000 bytes is over the 2 KBytes limit of the size exclude filter, so it is dropped.
            string big = TestRegistry.WriteFile(src, "big.doc", 3000);
            // Last written two years ago, inside the excluded modified range from 2000-01-01 to
            // one year ago.
            string old = TestRegistry.WriteFile(src, "old.doc", 10);
            File.SetLastWriteTime(old, DateTime.Now.AddYears(-2));
            string other = TestRegistry.NewFolder();
            // A second source folder; its files are kept on the first load and tested against the
            // hidden-file exclusion once it is enabled.
            string hidden = TestRegistry.WriteFile(other, ".hidden.doc", 10);
            string readOnly = TestRegistry.WriteFile(other, "ro.doc", 10);
            // Read-only, so its attributes are not exactly Normal; this is why it alone survives
            // once the hidden-file exclusion is on.
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);

            // The key stays open until the block ends so the filter subkeys can be written under
            // it; int values are stored as DWORD and the others as strings.
            using (var key = TestRegistry.WriteTask(101, "TaskSourceList", src + ";" + other,
                "Task_destination", "FTP", "Task_destinationFTPPort", 2121, "CheckBackup", "True",
                "Task_destinationFTPAddr", "127.0.0.1", "DR_VolumeLabel", "USB"))
            {
                // Include filters are only read while a path is excluded, and these come before
                // the exclude filters, so they keep what the exclude filters keep.
                TestRegistry.WriteFilter(key, 0, "filter_type", "file", "file_masked_text", "*.doc");
                TestRegistry.WriteFilter(key, 1, "filter_type", "folder", "folder_text", "nowhere");
                TestRegistry.WriteFilter(key, 2, "filter_type", "dateTime", "datetime_type", "days", "datetime_count_unit", 1);
                TestRegistry.WriteFilter(key, 3, "filter_type", "attributes", "attributes_Hidden", "True");
                TestRegistry.WriteFilter(key, 4, "filter_type", "size", "size_variant", "Low", "size_size", 1);
                TestRegistry.WriteFilter(key, 5, "filter_type", "file", "filter_include", "False", "file_masked_text", "*.txt");
                TestRegistry.WriteFilter(key, 6, "filter_type", "folder", "filter_include", "False", "folder_text", "skipme");
                // Only this filter sets size_type, which is why Filters[7] is the one checked for
                // KBytes below.
                TestRegistry.WriteFilter(key, 7, "filter_type", "size", "filter_include", "False", "size_variant", "Heigh",
                    "size_size", 2, "size_type", "KBytes");
                // The range ends one year before now, so only old.doc, written two years ago,
                // falls inside it.
                TestRegistry.WriteFilter(key, 8, "filter_type", "dateTime", "filter_include", "False", "datetime_variant", "Modified",
                    "datetime_type", "date_beetwin", "datetime_dateStart", "2000-01-01 00:00:00",
                    "datetime_dateEnd", DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss"));
                // Written disabled, so the first GetFiles ignores it; it is switched on further
                // down.
                TestRegistry.WriteFilter(key, 9, "filter_type", "attributes", "filter_include", "False", "attributes_Hidden", "True",
                    "filter_enabled", "False");
            }

            Task task = new Task();
            Assert.True(task.Load(101));
            Assert.Equal(101, task.ID);
            Assert.Equal(Task.DestinationVariant.FTP, task.Task_destination);
            Assert.Equal(2121, task.Task_destinationFTPPort);
            Assert.True(task.CheckBackup);
            Assert.Equal("USB", task.DR_VolumeLabel);
            // This setting is not written to the registry, so 3 is the value the loaded task holds
            // without it.
            Assert.Equal(3, task.Task_destinationFTPAdvProxiNumberConnect);
            // All ten numbered subkeys become filters, the disabled one included.
            Assert.Equal(10, task.Filters.Count);
            Assert.Equal(Filter.size_Type.KBytes, task.Filters[7].size_type);
            // The stored date text is read back as a DateTime at midnight.
            Assert.Equal(new DateTime(2000, 1, 1), task.Filters[8].datetime_dateStart);

            var expected = new List<string> { keep, hidden, readOnly };
            expected.Sort();
            var files = task.GetFiles();
            files.Sort();
            Assert.Equal(expected, files);

            // The hidden-file exclusion, once enabled, also drops files whose attributes are
            // exactly Normal.
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Settings.myRegKey + @"\Tasks\101\Filters\9", true))
                key.SetValue("filter_enabled", "True");
            // Reloading the same Task object picks up the changed filter_enabled value.
            task.Load(101);
            Assert.Equal(new List<string> { readOnly }, task.GetFiles());
            // GetPaths gives the source list split on ';' in its written order.
            Assert.Equal(new List<string> { src, other }, task.GetPaths());

            // An ID with no registry key makes Load return false.
            Assert.False(new Task().Load(999999));
        }

        [Fact]
        public void FiltersTakeBackInOrderMatchNameEndingsAndPassOverUnreadablePaths()
        {
            string src = TestRegistry.NewFolder();
            // 3000 bytes is over the 2 KBytes size limit, so it is dropped and then taken back by
            // the later *.doc include filter.
            string bigDoc = TestRegistry.WriteFile(src, "big.doc", 3000);
            // Ends in .docx, so *.doc does not match it, and it stays dropped by size.
            TestRegistry.WriteFile(src, "big.docx", 3000);
            TestRegistry.WriteFile(src, "c.txt", 10);
            // Ends in .bak, so the *.txt exclude filter does not catch it, unlike c.txt.
            string bak = TestRegistry.WriteFile(src, "c.txt.bak", 10);
            // A trailing ';' and a missing file, with a size filter.
            Task task = new Task() { TaskSourceList = src + ";" + Path.Combine(src, "gone.bin") + ";" };
            task.Filters.Add(new Filter() { filter_include = false, file_masked_text = "*.txt" });
            task.Filters.Add(new Filter() { filter_include = false, filter_type = Filter.filter_Type.size, size_variant = Filter.size_Variant.Heigh,
                size_size = 2, size_type = Filter.size_Type.KBytes });
            // A later include filter takes back what an earlier exclude filter dropped.
            task.Filters.Add(new Filter() { file_masked_text = "*.doc" });

            // TaskWork collects the files the service would back up for this task; the missing
            // gone.bin and the empty entry after the trailing ';' must add nothing and throw
            // nothing.
            var files = NORREMEX.ExtraBackup.Service.Tasks.TaskWork.CreateInstance(task, 1).Files.Select(f => f.Name).ToList();
            files.Sort();
            Assert.Equal(new List<string> { bigDoc, bak }, files);
        }

        [Fact]
        public void SerializeThenDeSerializeGivesTheTaskBack()
        {
            Task task = new Task();
            task.TaskSourceList = "/data;/home";
            task.Task_destination = Task.DestinationVariant.Removable;
            task.DR_DestinationFolder = @"E:\Backups";
            task.Filters.Add(new Filter() { filter_include = false, filter_type = Filter.filter_Type.size, size_size = 5, size_type = Filter.size_Type.MBytes });

            // DeSerialize takes the ID as its own argument, so the copy gets 7 whatever ID the
            // original had.
            Task copy = Task.DeSerialize(task.Serialize(), 7);

            Assert.Equal(7, copy.ID);
            Assert.Equal("/data;/home", copy.TaskSourceList);
            Assert.Equal(Task.DestinationVariant.Removable, copy.Task_destination);
            Assert.Equal(@"E:\Backups", copy.DR_DestinationFolder);
            Assert.Single(copy.Filters);
            Assert.False(copy.Filters[0].filter_include);
            Assert.Equal(Filter.size_Type.MBytes, copy.Filters[0].size_type);
            Assert.Equal(5, copy.Filters[0].size_size);
        }

        [Fact]
        public void FilterNameDescribesEachKindOfFilter()
        {
            Assert.Equal("Include files matching *.txt", new Filter() { file_masked_text = "*.txt" }.Filter_Name);
            // A mask of only spaces is shown as *.*.
            Assert.Equal("Include files matching *.*", new Filter() { file_masked_text = "  " }.Filter_Name);
            // With file_nameMathing off, the mask is named as an exact file name rather than a
            // pattern.
            Assert.Equal("Exclude the file named a.doc", new Filter() { filter_include = false, file_nameMathing = false, file_masked_text = "a.doc" }.Filter_Name);
            Assert.Equal("Include folders whose name contains tmp", new Filter() { filter_type = Filter.filter_Type.folder, folder_text = "tmp" }.Filter_Name);
            // folder_empty set makes the name about empty folders instead of folder_text.
            Assert.Equal("Include empty folders", new Filter() { filter_type = Filter.filter_Type.folder, folder_empty = true }.Filter_Name);
            Assert.Equal("Include files created in the last 3 days",
                new Filter() { filter_type = Filter.filter_Type.dateTime, datetime_variant = Filter.datetime_Variant.Created, datetime_type = Filter.datetime_Type.days, datetime_count_unit = 3 }.Filter_Name);
            Assert.Equal("Include files with the attribute hidden or system",
                new Filter() { filter_type = Filter.filter_Type.attributes, attributes_Hidden = true, attributes_System = true }.Filter_Name);
            // An attributes filter with no attribute set still gets a name.
            Assert.Equal("Include files, no attributes chosen", new Filter() { filter_type = Filter.filter_Type.attributes }.Filter_Name);
            Assert.Equal("Exclude  files larger than 5 MB.",
                new Filter() { filter_include = false, filter_type = Filter.filter_Type.size, size_variant = Filter.size_Variant.Heigh, size_size = 5, size_type = Filter.size_Type.MBytes }.Filter_Name);
        }
    }
}
