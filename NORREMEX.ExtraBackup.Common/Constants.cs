/*
 * Holds every text that the service and the filters show, as public string fields with English
 * defaults, and applies the loaded translation when an instance is built. The constructor passes
 * the new instance to Translator.TranslateForm, which replaces the fields marked Translatable. A
 * field with no translation keeps its default. Many texts are composite format strings with
 * numbered slots such as {0} and {1} that are filled in later. A translation that drops a slot
 * number drops that value from the shown text, and one that uses a number with no value behind it
 * makes formatting fail.
 */
namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// The texts that the service and the filters show. The constructor applies the loaded
    /// translation, so a .lng line "Constants.&lt;name&gt; = text" replaces a text.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// The translation runs in the constructor body, after the field initializers have set the
        /// English defaults. Each new Constants therefore shows the translation that is loaded at
        /// that moment.
        /// </summary>
        public Constants()
        {
            Translator.TranslateForm(this);
        }

        /// <summary>
        /// This text is translatable too, so the name of the built-in language can itself appear
        /// translated.
        /// </summary>
        [Translatable]
        public string Settings_LNGDef = "English (Default)";
        [Translatable]
        public string Connection_Try_Establish = "Connecting to the FTP server...";
        [Translatable]
        public string Connection_Established = "Connection established.";
        [Translatable]
        public string Error_Connection = "Could not connect to the FTP server.";
        /// <summary>
        /// Two slots: 3 in the second slot gives "tries left: 3." A translation may move the slots
        /// within the sentence as long as their numbers stay.
        /// </summary>
        [Translatable]
        public string Error_Connection_Retry = "Could not connect to {0}, tries left: {1}.";
        [Translatable]
        public string Error_WrongLoginPassword = "The FTP server refused the login or password.";
        /// <summary>
        /// {0} takes the backup file's name.
        /// </summary>
        [Translatable]
        public string Error_Upload = "Could not upload the backup file {0}.";
        /// <summary>
        /// The retry texts show a count of tries left; for example, 2 gives "Upload failed, tries
        /// left: 2."
        /// </summary>
        [Translatable]
        public string Error_Upload_Retry = "Upload failed, tries left: {0}.";
        [Translatable]
        public string Error_Download_Retry = "Download failed, tries left: {0}.";
        [Translatable]
        public string Error_File_Locked = "The file is used by another process.";
        [Translatable]
        public string Error_Backup_Not_Found = "The backup file {0} was not found.";
        [Translatable]
        public string Error_Extract_Date_From_Backup = "Could not read the backup {0}: {1}";
        /// <summary>
        /// Three slots in a fixed order: the file, the backup, then the error text.
        /// </summary>
        [Translatable]
        public string Error_Extract_File_From_Backup = "Could not extract {0} from the backup {1}: {2}";
        [Translatable]
        public string Email_Sent = "The alert e-mail was sent.";
        [Translatable]
        public string Email_Sent_Error = "Could not send the alert e-mail: {0}";
        [Translatable]
        public string FileSystemWatcher_Changed = "The task's sources changed, the task is started.";
        [Translatable]
        public string Smart_USB_Task = "The task's removable drive was attached, the task is started.";
        [Translatable]
        public string Removable_Disk_Not_Found = "No removable drive that fits the task is attached.";
        [Translatable]
        public string Task_Generating_Filelist = "Generating the file list...";
        /// <summary>
        /// The file count goes in slot 0 and the folder count in slot 1. For example, 120 and 8
        /// give "Found 120 files in 8 folders."
        /// </summary>
        [Translatable]
        public string Task_Generating_Filelist_Started = "Found {0} files in {1} folders.";
        /// <summary>
        /// The percent sign here is literal text, not a format specifier. For example, 42 gives
        /// "Checking files: 42%".
        /// </summary>
        [Translatable]
        public string Task_Generating_Filelist_Percent = "Checking files: {0}%";
        [Translatable]
        public string Task_Generating_Filelist_Completed = "{0} files to back up.";
        [Translatable]
        public string Task_Checking_Backups_Identity = "Checking the earlier backups...";
        [Translatable]
        public string Task_BI_File_Not_Found = "The backup {0} no longer exists.";
        [Translatable]
        public string Task_Real_Nothing_To_Do = "No file changed since the last backup, nothing to do.";
        /// <summary>
        /// Same slot order as Task_Generating_Filelist_Started: files first, then folders.
        /// </summary>
        [Translatable]
        public string Task_Real_Stats = "Backing up {0} files in {1} folders.";
        [Translatable]
        public string Task_Zipping = "Compressing files...";
        [Translatable]
        public string Task_Zipping_Progress = "Compressing: {0}%";
        /// <summary>
        /// The size goes into the text as a number of KB. For example, 2048 gives "Compression
        /// complete, 2048 KB."
        /// </summary>
        [Translatable]
        public string Task_Zipping_Complete = "Compression complete, {0} KB.";
        [Translatable]
        public string Task_Writing_Data_Database = "Writing the catalogue...";
        [Translatable]
        public string Task_Copy_Uploading = "Uploading the backup...";
        [Translatable]
        public string Task_Copy_Uploading_Progress = "Uploading: {0}%";
        [Translatable]
        public string Task_Copy_Upload_Complete = "Upload complete.";
        /// <summary>
        /// Slot 0 is the current backup and slot 1 the total. For example, 2 and 5 give
        /// "Downloading backup 2 of 5...". The same pattern holds for the completion and unzipping
        /// texts below.
        /// </summary>
        [Translatable]
        public string Task_Copy_Downloading = "Downloading backup {0} of {1}...";
        [Translatable]
        public string Task_Copy_Downloading_Progress = "Downloading: {0}%";
        [Translatable]
        public string Task_Copy_Download_Complete = "Backup {0} of {1} downloaded.";
        [Translatable]
        public string Task_Unzipping = "Extracting backup {0} of {1}...";
        [Translatable]
        public string Task_Unzipping_Progress = "Extracting: {0}%";
        [Translatable]
        public string Task_Unzipping_Complete = "Backup {0} of {1} extracted.";
        [Translatable]
        public string Warning_File_Exists = "The file {0} already exists.";
        [Translatable]
        public string Warning_Waiting_User_Responce = "Waiting for the user's answer...";
        /// <summary>
        /// The addFilter_ texts are fragments, such as a verb, a noun phrase, a time span or a
        /// unit, rather than full sentences.
        /// </summary>
        [Translatable]
        public string addFilter_Include = "Include";
        [Translatable]
        public string addFilter_Exclude = "Exclude";
        [Translatable]
        public string addFilter_FilesWildcard = "files matching {0}";
        [Translatable]
        public string addFilter_FileN = "the file named {0}";
        [Translatable]
        public string addFilter_NameContains = "folders whose name contains {0}";
        [Translatable]
        public string addFilter_NameEmpty = "empty folders";
        [Translatable]
        public string addFilter_ifModified = "files modified";
        [Translatable]
        public string addFilter_ifCreated = "files created";
        [Translatable]
        public string addFilter_ifAccessed = "files accessed";
        /// <summary>
        /// Slot 0 takes the count. For example, 6 gives "in the last 6 months", and the days, hours
        /// and minutes texts work the same way.
        /// </summary>
        [Translatable]
        public string addFilter_inMonth = "in the last {0} months";
        [Translatable]
        public string addFilter_inDays = "in the last {0} days";
        [Translatable]
        public string addFilter_inHours = "in the last {0} hours";
        [Translatable]
        public string addFilter_inMin = "in the last {0} minutes";
        /// <summary>
        /// Two slots: the start comes first and the end second.
        /// </summary>
        [Translatable]
        public string addFilter_Between = "between {0} and {1}";
        [Translatable]
        public string addFilter_ReadOnly = "read-only";
        [Translatable]
        public string addFilter_Archive = "archive";
        [Translatable]
        public string addFilter_Hidden = "hidden";
        [Translatable]
        public string addFilter_System = "system";
        [Translatable]
        public string addFilter_Compressed = "compressed";
        [Translatable]
        public string addFilter_Encrypted = "encrypted";
        /// <summary>
        /// A single connecting word with no slot.
        /// </summary>
        [Translatable]
        public string addFilter_or = "or";
        /// <summary>
        /// Slot 0 takes the attribute text, for example the text of addFilter_Hidden.
        /// </summary>
        [Translatable]
        public string addFilter_attrSet = "files with the attribute {0}";
        [Translatable]
        public string addFilter_attrNoSet = "files, no attributes chosen";
        /// <summary>
        /// Slot 0 takes a size. The unit texts addFilter_SizeB, addFilter_SizeKB and
        /// addFilter_SizeMB follow below.
        /// </summary>
        [Translatable]
        public string addFilter_FSizeMin = "files smaller than {0}";
        [Translatable]
        public string addFilter_FSizeEq = "files of exactly {0}";
        [Translatable]
        public string addFilter_FSizeMax = "files larger than {0}";
        [Translatable]
        public string addFilter_SizeB = "bytes";
        [Translatable]
        public string addFilter_SizeKB = "KB";
        [Translatable]
        public string addFilter_SizeMB = "MB";
        /// <summary>
        /// Status texts for a task's life cycle in the queue. None of them has a slot.
        /// </summary>
        [Translatable]
        public string Task_Added_To_Queue = "The task was added to the queue.";
        [Translatable]
        public string Task_Removed_From_Queue = "The task was removed from the queue.";
        [Translatable]
        public string Task_Started = "The task started.";
        [Translatable]
        public string Task_Completed = "The task completed.";
        [Translatable]
        public string Task_Completed_With_Fails = "The task completed with errors.";
        [Translatable]
        public string Task_Aborted = "The task was stopped.";
    }
}
