/*
 * Defines numbered event codes grouped into ranges: a user-interface start at 3, task lifecycle
 * and progress codes from 10 to 36, severities at 40 to 42, email at 50 to 52, and failure and
 * retry conditions from 60 to 71. Every member is given an explicit value, so the gaps between
 * groups are unused numbers.
 */
namespace NORREMEX.ExtraBackup.Common
{
    public enum EBEvents
    {
        User_Interface_Started = 3,
        
        Task_Created = 10,
        Task_Changed = 11,
        Task_Deleted = 12,
        Task_Check_Backups_Identity = 17,

        Task_Add_To_Queue = 18,
        Task_Remove_From_Queue = 19,
        Task_Started = 20,
        Task_Generating_Filelist = 21,
        Task_Generating_Filelist_Completed = 22,
        Task_Zipping = 23,
        Task_Zipping_Progress = 24,
        Task_Zipping_Complete = 25,
        Task_Unzipping = 26,
        Task_Unzipping_Progress = 27,
        Task_Unzipping_Complete = 28,
        Task_Copy = 29,
        Task_Copy_Completed = 30,
        Task_Copy_Start = 31,



        /// <summary>
        /// The blank lines above leave no numeric gap, since 31 is followed directly by 32.
        /// </summary>
        Task_Completed = 32,
        Task_Aborted = 33,
        Task_Try_Connection_Established = 34,
        Task_Connection_Established = 35,
        Task_Writing_Database = 36,


        Error = 40,
        Warning = 41,
        Information = 42,

        Email_Sending = 50,
        Exception_AlertEventSendEmail = 51,
        OnEmail_Sent = 52,

        Task_CompitedWithFails = 60,
        Task_Triggered = 61,
        ConnectFail = 62,
        WrongLoginPassword = 63,
        FileLocked = 64,
        FTP_Retry = 65,
        Upload_Retry = 66,
        Download_Retry = 67,
        ErrorCopyBackupNotFound = 68,
        MissingBackup = 69,
        FailToRestoreFile = 70,
        RestoreAccesToBackup = 71,
    }
}
