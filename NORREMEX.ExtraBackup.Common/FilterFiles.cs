using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Filtr file
    /// </summary>
    class FilterFiles
    {
        /// <summary>
        /// is excluded file
        /// </summary>
        private bool excludefile = false;

/// <summary>
/// Decides whether a file name passes one name filter. Returns the negation of excludefile on a
/// match and excludefile itself otherwise, so the meaning depends on the value isExcluded left in
/// that field.
/// </summary>
private bool fFile(string mynode,Filter filter)
{
    string myname = mynode.ToLower();
    if (!filter.file_nameMathing)
    {
        if (filter.file_masked_text.ToLower() == myname)
        {
            return !excludefile;
        }
    }
    else
    {
        if(filter.file_masked_text.Contains("*.*"))
        {
            return !excludefile;
        }
        // Each ';'-separated mask is matched only by its text from its first dot on, at the end of
        // the name. For example, "*.txt;*.doc" matches "a.txt" and "b.doc" but not "a.txt.bak".
        string[] array_task_Extensions = filter.file_masked_text.ToLower().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        if (array_task_Extensions.Length > 0)
        {
            foreach (string strExtension in array_task_Extensions)
            {
                string[] array_file_Extensions = strExtension.Split('.');
                if (array_file_Extensions.Length > 1)
                {
                    // This is an ending test, so ".doc" does not match ".docx".
                    if (myname.EndsWith(strExtension.Substring(strExtension.IndexOf('.'))))
                    {
                        return !excludefile;
                    }
                }
            }
        }
    }
    return excludefile;
}

/// <summary>
/// Like fFile, returns the negation of excludefile for a folder that matches and excludefile
/// otherwise. With folder_empty set, only a folder with no files and no subfolders matches. A
/// folder that cannot be listed counts as not matching.
/// </summary>
private bool fFolder(string mynode, Filter filter)
{
    if (filter.folder_empty == true)
    {
        try
        {
            if (Directory.GetDirectories(mynode).Length + Directory.GetFiles(mynode).Length == 0)
            {
                return !excludefile;
            }
        }
        catch { return excludefile; }
        
    }
    else
    {
        // This is a case-insensitive substring of the whole path, so any parent folder name can
        // match as well.
        if (mynode.ToLower().Contains(filter.folder_text.ToLower()) == true)
        {
            return !excludefile;
        }
        
    }
    return excludefile;
}

/// <summary>
/// If datetime_variant fits no case, the date stays DateTime.MinValue and none of the relative
/// ranges can match.
/// </summary>
private bool fDateTime(string mynode, Filter filter)
{
    DateTime dtcreated = DateTime.MinValue;
    switch (filter.datetime_variant)
    {
        case Filter.datetime_Variant.Created:
            dtcreated = new FileInfo(mynode).CreationTime;
            break;
        case Filter.datetime_Variant.Last_Accessed:
            dtcreated = new FileInfo(mynode).LastAccessTime;
            break;
        case Filter.datetime_Variant.Modified:
            dtcreated = new FileInfo(mynode).LastWriteTime;
            break;
    }
    switch (filter.datetime_type)
    {
        case Filter.datetime_Type.months:
            // This is the relative window. For example, months with a count of 3 matches a date
            // later than three months before now. Both bounds are exclusive.
            if (dtcreated > DateTime.Now.AddMonths(-filter.datetime_count_unit))
            {
                return !excludefile;
            }
            break;
        case Filter.datetime_Type.days:
            if (dtcreated > DateTime.Now.AddDays(-filter.datetime_count_unit))
            {
                return !excludefile;
            }
            break;
        case Filter.datetime_Type.hours:
            if (dtcreated > DateTime.Now.AddHours(-filter.datetime_count_unit))
            {
                return !excludefile;
            }
            break;
        case Filter.datetime_Type.minutes:
            if (dtcreated > DateTime.Now.AddMinutes(-filter.datetime_count_unit))
            {
                return !excludefile;
            }
            break;
        case Filter.datetime_Type.time_beetwin:
            // Both ends are exclusive, and the full DateTime is compared, so the date part of the
            // start and end values counts too.
            if (dtcreated > filter.datetime_timeStart && dtcreated < filter.datetime_timeEned)
            {
                return !excludefile;
            }
            break;
        case Filter.datetime_Type.date_beetwin:
            if (dtcreated > filter.datetime_dateStart && dtcreated < filter.datetime_dateEnd)
            {
                return !excludefile;
            }
            break;

    }
    return excludefile;
}

/// <summary>
/// A path whose attributes cannot be read, such as a missing file, does not match.
/// </summary>
private bool fAttribute(string mynode, Filter filter)
{
    FileAttributes attribute;
    try
    {
        FileInfo fi = new FileInfo(mynode);
        attribute = fi.Attributes;
    }
    catch { return excludefile; }
    // A flag is tested by looking for its name in the flags' string form. A file whose attributes
    // are exactly Normal always takes the match result, whatever flags are selected.
    if ((filter.attributes_Archive == true && attribute.ToString().Contains(FileAttributes.Archive.ToString()) == true)
    || (filter.attributes_Compressed == true && attribute.ToString().Contains(FileAttributes.Compressed.ToString()) == true)
    || (filter.attributes_Encripted == true && attribute.ToString().Contains(FileAttributes.Encrypted.ToString()) == true)
    || (filter.attributes_Hidden == true && attribute.ToString().Contains(FileAttributes.Hidden.ToString()) == true)
    || (filter.attributes_ReaadOnly == true && attribute.ToString().Contains(FileAttributes.ReadOnly.ToString()) == true)
    || (filter.attributes_System == true && attribute.ToString().Contains(FileAttributes.System.ToString()) == true))
    {
        return !excludefile;
    }
    if (attribute == FileAttributes.Normal)
    {
        return !excludefile;
    }
    return excludefile;
}

/// <summary>
/// A KBytes size is multiplied by 1024 and an MBytes size by 1024*1024. For example, 5 MBytes gives
/// 5242880 bytes. Low means smaller, Medium means exactly equal, and Heigh means larger. A path
/// whose size cannot be read, such as a missing file, does not match.
/// </summary>
private bool fSize(string mynode, Filter filter)
{
    long lsize;
    try { lsize = new System.IO.FileInfo(mynode).Length; }
    catch { return excludefile; }
    long lfilterVolume = filter.size_size;
    if (filter.size_type == Filter.size_Type.KBytes) lfilterVolume = lfilterVolume * 1024;
    if (filter.size_type == Filter.size_Type.MBytes) lfilterVolume = lfilterVolume * 1024 * 1024;

    if (filter.size_variant == Filter.size_Variant.Low)
    {
        if (lsize < lfilterVolume) return !excludefile;
    }

    if (filter.size_variant == Filter.size_Variant.Medium)
    {
        if (lsize == lfilterVolume) return !excludefile;
    }

    if (filter.size_variant == Filter.size_Variant.Heigh)
    {
        if (lsize > lfilterVolume) return !excludefile;
    }

    return excludefile;
}

        /// <summary>
        /// Runs the enabled filters in order and returns true when the path is to be skipped.
        /// excludefile is reset here and shared with the f* helpers. A filter that cannot change
        /// the current state is skipped: an include filter while the path is kept, an exclude
        /// filter while it is excluded. So a later include filter takes back a path that an
        /// earlier exclude filter dropped.
        /// </summary>
        private bool isExcluded(string f, Task task,bool isFile)
        {
            excludefile = false;
            foreach (Filter filter in task.Filters)
            {
                if (filter.filter_enabled == false)
                {
                    continue;
                }
                if (excludefile == !filter.filter_include)
                {
                    continue;
                }
                // Only folder filters apply to folders. Name, date, attribute and size filters
                // apply only to files.
                if(isFile == true)
                {
                    if(filter.filter_type == Filter.filter_Type.file)
                    excludefile = fFile(f, filter);
                }
                if (isFile == false)
                {
                    if (filter.filter_type == Filter.filter_Type.folder)
                    excludefile = fFolder(f, filter);
                }
                if (isFile == true)
                {
                    if (filter.filter_type == Filter.filter_Type.dateTime)
                    excludefile = fDateTime(f, filter);
                }
                if (isFile == true)
                {
                    if (filter.filter_type == Filter.filter_Type.attributes)
                    excludefile = fAttribute(f, filter);
                }
                if (isFile == true)
                {
                    if (filter.filter_type == Filter.filter_Type.size)
                    excludefile = fSize(f, filter);
                }

            }
            return excludefile;
        }
		/// <summary>
		/// file path
		/// </summary>
        private List<string> FileList = new List<string>(); 
		/// <summary>
		/// exclude
		/// </summary>
        public List<string> exclude(Task task,out long size)
        {
            // _size is not reset here, so repeated calls on the same instance add to the earlier
            // total.
            FileList = new List<string>();
            // An entry that is not an existing folder is treated as a file. An entry left empty
            // by a trailing ';' is no path and is passed over.
            string[] array_src = task.TaskSourceList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string path in array_src)
            {
                if (Directory.Exists(path))
                {
                    if (isExcluded(path, task,false) == false)
                    {
                        getFilesFromDirectory(path, task);
                    }
                }
                else
                {
                    if (isExcluded(path, task,true) == false)
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(path);
                            if (fi.Exists == true) _size += fi.Length;
                        }
                        catch { }
                        // The path is still listed when reading its size fails.
                        FileList.Add(path);
                    }
                }
            }
            size = _size;
            return FileList;
        }

        /// <summary>
        /// exclude path
        /// </summary>
        public List<string> excludePath(Task task)
        {
            FileList = new List<string>();
            string[] array_src = task.TaskSourceList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string path in array_src)
            {
                if (Directory.Exists(path))
                {
                    if (isExcluded(path, task,false) == false)
                    {
                        if (!FileList.Contains(path)) FileList.Add(path);
                    }
                }
                else
                {
                    if (isExcluded(path, task, true) == false)
                    {
                        // For a kept file, only its parent folder is listed. Each folder is listed
                        // once.
                        try { if (!FileList.Contains(new FileInfo(path).DirectoryName)) FileList.Add(new FileInfo(path).DirectoryName); }
                        catch { }
                        
                    }
                }
            }
            return FileList;
        }

        private long _size = 0;
        /// <summary>
        /// Z podanej folderu Wyszukuje plliki Pasujace do warunkow zadania
        /// Dodaje znalezony plik do listy pliko do archiwizowania
        /// </summary>
        private void getFilesFromDirectory(string path, Task task)
        {
            if(Directory.Exists(path))
            {
                if (isExcluded(path, task, false) == false)
                {
                    try
                    {
                        //Wyszukujemy pasujace pliki
                        string[] array_file = Directory.GetFiles(path);
                        foreach (string file in array_file)
                        {
                            if (isExcluded(file, task, true) == false)
                            {
                                try
                                {
                                    FileInfo fi = new FileInfo(file);
                                    if (fi.Exists == true) _size += fi.Length;
                                }
                                catch { }
                                FileList.Add(file);
                            }
                        }

                        string[] array_dir = Directory.GetDirectories(path);
                        foreach (string path_f in array_dir)
                        {
                            getFilesFromDirectory(path_f, task);
                        }
                    }
                    catch
                    {
                        return;

                    }
                }
            }
        }
    }
}
