/*
 * Holds one backup task's settings and moves them between the registry, XML and the filter code.
 * Load reads the key Settings.masterKey\Tasks\<id> field by field, using each field's current
 * value as the default, then rebuilds Filters from numbered subkeys through LoadFilter. GetFiles
 * and GetPaths hand the loaded task to FilterFiles. SetLastRunDate and the two size setters write
 * single values back through SetValue. Each open of a task key happens under the static KeyLock,
 * so loads and writes from different threads, for any task, run one at a time.
 */
namespace NORREMEX.ExtraBackup.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.Win32;

    /// <summary>
    /// A backup job as stored under Settings.masterKey\Tasks\&lt;ID&gt;: one registry value per
    /// field, named as the field, and its filters under the subkeys Filters\0..n.
    /// </summary>
    public class Task
    {
        public enum DestinationVariant
        {
            HardDrive, FTP, Removable
        }

        /// <summary>
        /// Stays 0 until Load or DeSerialize sets it. SetValue opens the key for this ID, so every
        /// write depends on it being set first.
        /// </summary>
        public long ID = 0;
        /// <summary>
        /// Files and folders to back up, separated by ';'.
        /// </summary>
        public string TaskSourceList = string.Empty;
        /// <summary>
        /// Each Load replaces this list rather than appending to it.
        /// </summary>
        public List<Filter> Filters = new List<Filter>();

        public bool CheckFileSystemWatcher = false;
        /// <summary>
        /// Delay in seconds between a change in the sources and the queued backup.
        /// </summary>
        public int TimeWorkFileSystemWatcher = 60;
        public bool CheckBackup = false;
        public string TaskCompressPassword = string.Empty;

        public DestinationVariant Task_destination = DestinationVariant.HardDrive;
        public string Task_destinationLocalPath = string.Empty;
        public string Task_destinationFTPAddr = string.Empty;
        /// <summary>
        /// 21 is the standard FTP control port.
        /// </summary>
        public int Task_destinationFTPPort = 21;
        public string Task_destinationFTPLogin = string.Empty;
        public string Task_destinationFTPPass = string.Empty;
        public string Task_destinationFTPPath = string.Empty;
        public bool Task_destinationFTPPassive = true;
        public int Task_destinationFTPAdvProxiNumberConnect = 3;
        /// <summary>
        /// Seconds.
        /// </summary>
        public int Task_destinationFTPAdvProxiTimeout = 30;
        /// <summary>
        /// Seconds between two connection tries.
        /// </summary>
        public int Task_destinationFTPAdvProxiPause = 5;

        public bool DR_EnableSmartDetect = false;
        public string DR_VolumeLabel = string.Empty;
        public string DR_VolumeSN = string.Empty;
        public string DR_VolumeLetter = string.Empty;
        public string DR_DestinationFolder = string.Empty;

        /// <summary>
        /// Under Mono, a key closed on one thread can make another thread's reads of the same key
        /// return their defaults, so only one thread at a time has a task's key open.
        /// </summary>
        private static readonly object KeyLock = new object();

        /// <summary>
        /// The key is opened writable because SetValue writes through the same method. The result
        /// is null when the task's key does not exist.
        /// </summary>
        private static RegistryKey OpenTaskKey(long id)
        {
            return Settings.masterKey.OpenSubKey(@"Tasks\" + id.ToString(), true);
        }

        /// <summary>
        /// Reads the task from the registry; false when its key is missing.
        /// </summary>
        public bool Load(long id)
        {
            // The lock is held while every value and filter is read, so no SetValue can open and
            // close a task key during the read.
            lock (KeyLock)
            using (RegistryKey key = OpenTaskKey(id))
            {
                if (key == null)
                    return false;

                // ID is assigned only after the key is known to exist, so a Load that returns
                // false leaves the object unchanged.
                ID = id;
                TaskSourceList = ReadString(key, "TaskSourceList", TaskSourceList);
                CheckFileSystemWatcher = Convert.ToBoolean(key.GetValue("CheckFileSystemWatcher", CheckFileSystemWatcher));
                TimeWorkFileSystemWatcher = Convert.ToInt32(key.GetValue("TimeWorkFileSystemWatcher", TimeWorkFileSystemWatcher));
                CheckBackup = Convert.ToBoolean(key.GetValue("CheckBackup", CheckBackup));
                TaskCompressPassword = ReadString(key, "TaskCompressPassword", TaskCompressPassword);

                // The value is parsed from its text ignoring case, so "ftp" and "FTP" both give
                // FTP. Numeric text also parses: "1" gives FTP, because HardDrive is 0. A name
                // that matches no member throws ArgumentException.
                Task_destination = (DestinationVariant)Enum.Parse(typeof(DestinationVariant), key.GetValue("Task_destination", Task_destination).ToString(), true);
                Task_destinationLocalPath = ReadString(key, "Task_destinationLocalPath", Task_destinationLocalPath);
                Task_destinationFTPAddr = ReadString(key, "Task_destinationFTPAddr", Task_destinationFTPAddr);
                Task_destinationFTPPort = Convert.ToInt32(key.GetValue("Task_destinationFTPPort", Task_destinationFTPPort));
                Task_destinationFTPLogin = ReadString(key, "Task_destinationFTPLogin", Task_destinationFTPLogin);
                Task_destinationFTPPass = ReadString(key, "Task_destinationFTPPass", Task_destinationFTPPass);
                Task_destinationFTPPath = ReadString(key, "Task_destinationFTPPath", Task_destinationFTPPath);
                Task_destinationFTPPassive = Convert.ToBoolean(key.GetValue("Task_destinationFTPPassive", Task_destinationFTPPassive));
                Task_destinationFTPAdvProxiNumberConnect = Convert.ToInt32(key.GetValue("Task_destinationFTPAdvProxiNumberConnect", Task_destinationFTPAdvProxiNumberConnect));
                Task_destinationFTPAdvProxiTimeout = Convert.ToInt32(key.GetValue("Task_destinationFTPAdvProxiTimeout", Task_destinationFTPAdvProxiTimeout));
                Task_destinationFTPAdvProxiPause = Convert.ToInt32(key.GetValue("Task_destinationFTPAdvProxiPause", Task_destinationFTPAdvProxiPause));

                DR_EnableSmartDetect = Convert.ToBoolean(key.GetValue("DR_EnableSmartDetect", DR_EnableSmartDetect));
                DR_VolumeLabel = ReadString(key, "DR_VolumeLabel", DR_VolumeLabel);
                DR_VolumeSN = ReadString(key, "DR_VolumeSN", DR_VolumeSN);
                DR_VolumeLetter = ReadString(key, "DR_VolumeLetter", DR_VolumeLetter);
                DR_DestinationFolder = ReadString(key, "DR_DestinationFolder", DR_DestinationFolder);

                // A fresh list, so filters from an earlier Load do not pile up.
                Filters = new List<Filter>();
                using (RegistryKey filtersKey = key.OpenSubKey("Filters"))
                {
                    // Subkeys are numbered from 0 and read in that order; the first gap ends the list.
                    for (int i = 0; filtersKey != null; i++)
                    {
                        // With subkeys 0, 1 and 3 present, only 0 and 1 are read. With no Filters
                        // key at all, the loop condition is false from the start and the list
                        // stays empty.
                        using (RegistryKey f = filtersKey.OpenSubKey(i.ToString()))
                        {
                            if (f == null)
                                break;
                            Filters.Add(LoadFilter(f));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Starting from a new Filter means each missing value keeps the Filter's own field
        /// default.
        /// </summary>
        private static Filter LoadFilter(RegistryKey key)
        {
            Filter filter = new Filter();
            filter.filter_include = Convert.ToBoolean(key.GetValue("filter_include", filter.filter_include));
            filter.filter_Name = ReadString(key, "filter_Name", filter.filter_Name);
            filter.filter_enabled = Convert.ToBoolean(key.GetValue("filter_enabled", filter.filter_enabled));
            // The converters receive whatever GetValue returns: either the stored value or, when
            // none is stored, the filter's current field value.
            filter.filter_type = Filter.filter_Type_Converter(key.GetValue("filter_type", filter.filter_type));

            filter.file_nameMathing = Convert.ToBoolean(key.GetValue("file_nameMathing", filter.file_nameMathing));
            filter.file_masked_text = ReadString(key, "file_masked_text", filter.file_masked_text);
            filter.folder_empty = Convert.ToBoolean(key.GetValue("folder_empty", filter.folder_empty));
            filter.folder_text = ReadString(key, "folder_text", filter.folder_text);

            filter.datetime_variant = Filter.datetime_variant_Converter(key.GetValue("datetime_variant", filter.datetime_variant));
            filter.datetime_count_unit = Convert.ToInt32(key.GetValue("datetime_count_unit", filter.datetime_count_unit));
            filter.datetime_type = Filter.datetime_type_Converter(key.GetValue("datetime_type", filter.datetime_type));
            filter.datetime_dateStart = ReadDate(key, "datetime_dateStart", filter.datetime_dateStart);
            filter.datetime_dateEnd = ReadDate(key, "datetime_dateEnd", filter.datetime_dateEnd);
            filter.datetime_timeStart = ReadDate(key, "datetime_timeStart", filter.datetime_timeStart);
            filter.datetime_timeEned = ReadDate(key, "datetime_timeEned", filter.datetime_timeEned);

            // Attributes are stored as their integer flags. For example, 3 gives ReadOnly |
            // Hidden.
            filter.attributes_attr = (System.IO.FileAttributes)Convert.ToInt32(key.GetValue("attributes_attr", (int)filter.attributes_attr));
            filter.attributes_ReaadOnly = Convert.ToBoolean(key.GetValue("attributes_ReaadOnly", filter.attributes_ReaadOnly));
            filter.attributes_Archive = Convert.ToBoolean(key.GetValue("attributes_Archive", filter.attributes_Archive));
            filter.attributes_Hidden = Convert.ToBoolean(key.GetValue("attributes_Hidden", filter.attributes_Hidden));
            filter.attributes_System = Convert.ToBoolean(key.GetValue("attributes_System", filter.attributes_System));
            filter.attributes_Compressed = Convert.ToBoolean(key.GetValue("attributes_Compressed", filter.attributes_Compressed));
            filter.attributes_Encripted = Convert.ToBoolean(key.GetValue("attributes_Encripted", filter.attributes_Encripted));

            filter.size_variant = Filter.size_variant_Converter(key.GetValue("size_variant", filter.size_variant));
            filter.size_size = Convert.ToInt64(key.GetValue("size_size", filter.size_size));
            filter.size_type = Filter.size_type_Converter(key.GetValue("size_type", filter.size_type));
            return filter;
        }

        /// <summary>
        /// A missing value returns def. A stored numeric value comes back as its decimal text.
        /// </summary>
        private static string ReadString(RegistryKey key, string name, string def)
        {
            return Convert.ToString(key.GetValue(name, def));
        }

        /// <summary>
        /// Dates are stored as text in the invariant culture, e.g. "2026-12-14 10:30:00".
        /// </summary>
        private static DateTime ReadDate(RegistryKey key, string name, DateTime def)
        {
            // GetValue is called without a default, so a missing value can be told apart from a
            // stored one and def is returned unchanged.
            object value = key.GetValue(name);
            if (value == null)
                return def;
            // Parsing in the invariant culture keeps the result independent of the machine's
            // regional date format. Text that cannot be parsed throws FormatException.
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The files of the sources that the filters keep.
        /// </summary>
        public List<string> GetFiles()
        {
            // The size that exclude reports through its out parameter is discarded here.
            long size;
            return new FilterFiles().exclude(this, out size);
        }

        /// <summary>
        /// The folders of the sources that the filters keep.
        /// </summary>
        public List<string> GetPaths()
        {
            return new FilterFiles().excludePath(this);
        }

        private void SetValue(string name, object value)
        {
            // The write is skipped without error when the task's key is missing, for example for a
            // task deleted after it was loaded.
            lock (KeyLock)
            using (RegistryKey key = OpenTaskKey(ID))
            {
                if (key != null)
                    key.SetValue(name, value);
            }
        }

        public void SetLastRunDate()
        {
            // Written as invariant-culture text, the same form that ReadDate parses.
            SetValue("LastRunDate", DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSourceSize(long size)
        {
            // Sizes are stored as decimal strings, not as numeric registry values.
            SetValue("SourceSize", size.ToString());
        }

        public void SetBackUpSize(long size)
        {
            SetValue("BackUpSize", size.ToString());
        }

        public string Serialize()
        {
            return MyXMLSerealizator<Task>.Serialize(this);
        }

        /// <summary>
        /// Whatever ID the XML holds is replaced by the id argument, so the same XML can be
        /// restored under any task ID.
        /// </summary>
        public static Task DeSerialize(string xml, long id)
        {
            Task task = MyXMLSerealizator<Task>.DeSerialize(xml);
            task.ID = id;
            return task;
        }
    }
}
