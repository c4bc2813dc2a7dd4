/*
 * Wraps DotNetZip to build an archive from a list of files and to extract a single entry,
 * reporting progress as NotifyInfo through OutPut.Write. An entry's path is the file's full path
 * with the drive colon removed, and extraction rebuilds that same name from a full path to find
 * the entry. Zipping tracks progress in local variables. Extraction adds to static counters on
 * RestoreWorker and measures them against RestoreWorker.FilesizeTotal, so the percentage can span
 * several extraction calls. A progress message is sent only when the percentage has risen by more
 * than one point since the last one, and none after exactly 100 is reached.
 */
namespace NORREMEX.ExtraBackup.Service
{
    using Ionic.Zip;
    using NORREMEX.ExtraBackup.Common;
    using NORREMEX.ExtraBackup.Service.Tasks;

    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;
    using Ionic.Zlib;

    public class ZipParameters
    {
        /// <summary>
        /// Имя ZIP файла
        /// </summary>
        public string ZipName;

        /// <summary>
        /// Комментарий
        /// </summary> 
        public string Comment;

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password;

        /// <summary>
        /// Способ шифрования
        /// </summary>
        public EncryptionAlgorithm Encryption;
    }

    public class UnZipParameters
    {

    }

    public static class Zipper
    {
        static int ZipFlavor = 0;
        /// <summary>
        /// Every archive is built with best compression, Zip64 only when sizes require it, and
        /// UTF-8 as the alternate encoding.
        /// </summary>
        static CompressionLevel CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
        static Zip64Option Zip64 = Zip64Option.AsNecessary;
        static string Encoding = "utf-8";

        /// <summary>
        /// ZipFileSize is the sum of the entries' compressed sizes, not the length of the saved
        /// file. It is set to 0 first, so it is assigned even if saving throws.
        /// </summary>
        public static void ZipFiles(List<FileData> Files, ZipParameters Parameters, long TaskID, out long ZipFileSize)
        {
            ZipFileSize = 0;

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.UseUnicodeAsNecessary = true;
                    zip.Comment = Parameters.Comment;
                    zip.Password = Parameters.Password;
                    zip.Encryption = Parameters.Encryption;

                    long allSize = 0;

                    foreach (FileData file in Files)
                    {
                        // For "C:\Data\a.txt", GetDirectoryName gives "C:\Data" and the replace
                        // gives "C\Data", so the entry is stored as "C/Data/a.txt".
                        zip.AddFile(file.Name, Path.GetDirectoryName(file.Name).Replace(":\\", "\\"));
                        // The progress total uses the sizes recorded in FileData. If they sum to
                        // zero or less, the progress handler reports nothing.
                        allSize = allSize + file.FileSize;
                    }

                    long currentBytes = 0;
                    long currentBytesInFile = 0;
                    bool hundredSend = false;
                    double lastproc = 0;
                    // BytesTransferred counts bytes within the current entry, and the after-write
                    // event folds that count into the running total. With allSize 1000, a finished
                    // 400-byte file gives 40%, which is sent because 40 − 0 > 1. A later 41% is
                    // not sent, but 41.5% is.
                    zip.SaveProgress += (o, e) =>
                    {
                        if (hundredSend)
                            return;

                        if (allSize <= 0)
                            return;

                        if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
                        {
                            currentBytes += currentBytesInFile;
                            currentBytesInFile = 0;
                        }
                        else
                            currentBytesInFile = e.BytesTransferred;


                        double percentDone = (double)(currentBytes + currentBytesInFile) / (double)allSize * 100;

                        // The 100% message itself can still be sent on this call. Because the
                        // comparison is exact, a total that ends slightly below 100 never sets the
                        // flag.
                        if (percentDone == 100)
                            hundredSend = true;

                        if (percentDone - lastproc > 1)
                        {
                            OutPut.Write(new NotifyInfo()
                            {
                                TaskID = TaskID,
                                Event = EBEvents.Task_Zipping_Progress,
                                Type = EventType.Positive,
                                Message = string.Format(Translator.Constant.Task_Zipping_Progress, percentDone.ToString("0.00")),
                                StateComplited = percentDone
                            });

                            lastproc = percentDone;
                        }
                    };

                    zip.UseZip64WhenSaving = Zip64;
                    zip.CompressionLevel = CompressionLevel;

                    zip.ProvisionalAlternateEncoding = System.Text.Encoding.GetEncoding(Encoding);
                    zip.Save(Parameters.ZipName);

                    // Compressed sizes are read after Save, once the entries have been written.
                    foreach (var ze in zip.Entries)
                    {
                        ZipFileSize = ZipFileSize + ze.CompressedSize;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An empty new name makes the overload keep the entry's own file name.
        /// </summary>
        public static void UnZipFiles(string ZipFileName, string FileInZip, string DestinationFolder, string password, long TaskID)
        {
            UnZipFiles(ZipFileName, FileInZip, DestinationFolder, password, "", TaskID);
        }

        public static void UnZipFiles(string ZipFileName, string FileInZip, string DestinationFolder, string password, string newFileName, long TaskID)
        {
            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                try
                {
                    // The running byte counts are static on RestoreWorker, so they carry across
                    // calls and are measured against the restore's overall total, not against this
                    // archive alone.
                    long allSize = RestoreWorker.FilesizeTotal;
                    bool hundredSend = false;
                   
                    double lastproc = 0;

                    zip.ExtractProgress += (o, e) =>
                    {
                        if (hundredSend)
                            return;

                        if (allSize <= 0)
                            return;

                        // After an entry finishes, its last byte count joins the total. During
                        // writing, the current entry's count is refreshed. Other event types
                        // recompute the percentage from unchanged values.
                        if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
                        {
                            RestoreWorker.currentBytes += RestoreWorker.currentBytesInFile;
                            RestoreWorker.currentBytesInFile = 0;
                        }

                        if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)                        
                            RestoreWorker.currentBytesInFile = e.BytesTransferred;

                        double percentDone = (double)(RestoreWorker.currentBytes + RestoreWorker.currentBytesInFile) / (double)allSize * 100;

                        if (percentDone == 100)
                            hundredSend = true;

                        if (percentDone - lastproc > 1)
                        {
                            OutPut.Write(new NotifyInfo()
                            {
                                TaskID = TaskID,
                                IsRestore = true,
                                Event = EBEvents.Task_Unzipping_Progress,
                                Type = EventType.Positive,
                                Message = string.Format(Translator.Constant.Task_Unzipping_Progress, percentDone.ToString("0.00")),
                                StateComplited = percentDone
                            });

                            lastproc = percentDone;
                        }
                    };

                    zip.UseUnicodeAsNecessary = true;

                    // "C:\Data\a.txt" becomes "C/Data/a.txt", the name ZipFiles gives that file.
                    string FileInZipCorrected = FileInZip.Replace(":\\", "/").Replace("\\", "/");

                    // When no entry has this name, nothing is extracted and no error is raised.
                    ZipEntry entry = zip[FileInZipCorrected];

                    if (entry != null)
                    {
                        Console.WriteLine("Start unzipping {0}", FileInZip);

                        string newFileNameTarget = "";

                        if (string.IsNullOrEmpty(newFileName))
                            newFileNameTarget = Path.GetFileName(FileInZipCorrected);
                        else
                            newFileNameTarget = newFileName;

                        // The entry is extracted into a temporary file, which then replaces any
                        // existing file of the same name; a failed extraction leaves that file as
                        // it was.
                        string target = Path.Combine(DestinationFolder, newFileNameTarget);
                        // The temporary file is deleted in the finally block whether or not
                        // extraction and copying succeed.
                        string temp = Path.GetTempFileName();
                        try
                        {
                            using (FileStream fs = new FileStream(temp, FileMode.Create))
                            {
                                // With a non-empty password the entry is extracted with it.
                                // Otherwise it is extracted without one.
                                if (!string.IsNullOrEmpty(password))
                                {
                                    zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                                    entry.ExtractWithPassword(fs, password);
                                }
                                else
                                    entry.Extract(fs);
                            }
                            // FileMode.Create truncates an existing target before the extracted
                            // bytes are copied over it.
                            using (FileStream from = File.OpenRead(temp))
                            using (FileStream fs = new FileStream(target, FileMode.Create))
                                from.CopyTo(fs);
                        }
                        finally
                        {
                            File.Delete(temp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }          
            }
        }
    }
}
