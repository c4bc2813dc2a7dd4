/*
 * Sets up test state in two places: the registry, with task keys and their numbered filter subkeys
 * under Settings.masterKey, and the temp directory, with fresh folders and zero-filled files.
 * Values are passed as name/value pairs, so each even index must be a string name followed by its
 * value.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NORREMEX.ExtraBackup.Common;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// Writes tasks in the registry layout the README documents, as the interface does.
    /// </summary>
    public static class TestRegistry
    {
        public static RegistryKey WriteTask(long id, params object[] nameValues)
        {
            // Removes any earlier key for this ID, without failing if there is none, so a
            // rewritten task keeps no stale values.
            Settings.masterKey.DeleteSubKeyTree(@"Tasks\" + id, false);
            RegistryKey key = Settings.masterKey.CreateSubKey(@"Tasks\" + id);
            for (int i = 0; i < nameValues.Length; i += 2)
                key.SetValue((string)nameValues[i], nameValues[i + 1]);
            // The caller owns the open key and must dispose it; keeping it open lets WriteFilter
            // add subkeys.
            return key;
        }

        public static void WriteFilter(RegistryKey task, int index, params object[] nameValues)
        {
            using (RegistryKey key = task.CreateSubKey(@"Filters\" + index))
                for (int i = 0; i < nameValues.Length; i += 2)
                    key.SetValue((string)nameValues[i], nameValues[i + 1]);
        }

        public static string NewFolder()
        {
            // A new GUID per call keeps each test's folders apart, also across runs.
            string path = Path.Combine(Path.GetTempPath(), "eb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string WriteFile(string folder, string name, int size)
        {
            string path = Path.Combine(folder, name);
            // Creates any subfolders in name, such as sub in sub/b.bin, before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }
    }
}
