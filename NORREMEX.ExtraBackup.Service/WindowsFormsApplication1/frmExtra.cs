/*
 * Runs a hidden form whose tray icon is the service's visible face. It starts backup tasks when a
 * watched folder changes or a matching removable drive is inserted, and turns the service's log
 * messages into tray tooltips, balloons, sounds and e-mails. For a file-system change, the path is
 * matched against each watcher task's cached source files; on a match the task ID is held in a
 * pending list while a background worker sleeps the task's configured delay, then the ID is queued
 * on Worker and released. A drive insertion is matched on letter, label and serial number and
 * queued at once. The tray menu launches ExtraBackup.exe from the application folder.
 */
using NORREMEX.ExtraBackup.Common;
using NORREMEX.ExtraBackup.Service;
using NORREMEX.ExtraBackup.Service.Properties;
using NORREMEX.ExtraBackup.Service.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class frmExtra : Form
    {
        /// <summary>
        /// Cached copy of a watcher task's expanded source files, kept so GetFiles is not rerun on
        /// every file-system event; TaskID 0 marks the empty entry FindCached returns when nothing
        /// is cached.
        /// </summary>
        class WatherTask
        {
            public long TaskID;
            public List<string> sourcesFiles = new List<string>();
            /// <summary>
            /// The task's source list string at the time the files were read; when the task's
            /// current value differs, the handler rereads the files.
            /// </summary>
            public string Sources=string.Empty;
            public List<Filter> filters = new List<Filter>();
        }

        /// <summary>
        /// IDs of tasks waiting out their delay. A later change event for the same task is ignored
        /// until the worker completes. The watcher raises its events on several threads at once,
        /// so the list and the cache are only used under a lock on this list.
        /// </summary>
        List<long> TaskIDs = new List<long>();
        /// <summary>
        /// One cache entry per task ID seen by the watcher handler; entries are added or refreshed
        /// but never removed, and the list is used only under the lock on TaskIDs.
        /// </summary>
        List<WatherTask> watherTasks = new List<WatherTask>();

        /// <summary>
        /// Wires the log, drive and file-system events to the handlers below and starts the tray
        /// animation timer and both workers.
        /// </summary>
        public frmExtra()
        {
            InitializeComponent();
            OutPut.LogMessage += new EventHandler(OutPut_LogMessage);
            // The timer ticks every 200 ms, as set in the designer, and runs for the form's whole
            // life, showing the still icon whenever Animation is false.
            tAnimation.Start();
            LogHistory = new List<NotifyInfo>();

            USBWorker.Start();
            USBWorker.DriveInserted += new EventHandler(USBWorker_DriveInserted);

            FileSystemWorker.FileSystemChange += new EventHandler(FileSystemWorker_FileSystemChange);
            FileSystemWorker.Start();
        }

        /// <summary>
        /// Linear search by task ID; returns a fresh WatherTask with TaskID 0 rather than null when
        /// nothing is cached, so callers test TaskID instead of null.
        /// </summary>
        private WatherTask FindCached(long TaskID)
        {
            foreach (WatherTask item in watherTasks)
            {
                if (item.TaskID == TaskID)
                    return item;
                
            }
            return new WatherTask();
        }

        /// <summary>
        /// Decides which watcher tasks a file-system change belongs to and starts a delayed trigger
        /// for each one not already pending. The task list is read again on every event, and
        /// nothing more happens when the event arguments are not FileSystemEventArgs.
        /// </summary>
        void FileSystemWorker_FileSystemChange(object sender, EventArgs e)
        {
            FileSystemEventArgs args = e as FileSystemEventArgs;
            var tasks = TaskService.GetFileSystemWatcherTasks();
            // The lock covers the whole loop, so the pending check, the cache update and the add
            // to TaskIDs form one step with respect to other watcher threads and the completion
            // handler.
            if (args != null)
                lock (TaskIDs)
                foreach (Task item in tasks)
                    if (!TaskIDs.Contains(item.ID))
                    {
                        bool matches = true;

                        if (!item.CheckFileSystemWatcher)
                            matches = false;

                        if (item.TaskSourceList.Trim()=="")
                            matches = false;
                        else
                        {
                            // From here on, only a source folder that contains the changed path
                            // sets matches back to true.
                            matches = false;

                            List<string> sourcesFiles=new List<string>();

                            WatherTask cached=FindCached(item.ID);
                            // TaskID 0 is FindCached's not-found marker, so the file list is read
                            // and a new cache entry added.
                            if (cached.TaskID == 0)
                            {                                
                                WatherTask dTask=new WatherTask();
                                dTask.TaskID = item.ID;
                                dTask.sourcesFiles = item.GetFiles();
                                dTask.Sources = item.TaskSourceList;
                                dTask.filters = item.Filters;
                                watherTasks.Add(dTask);

                                sourcesFiles = dTask.sourcesFiles;
                            }
                            else
                            { 
                                // The cache is refreshed only when the source list string changes;
                                // if the files behind an unchanged source list change, the older
                                // file list is still used.
                                if(cached.Sources!=item.TaskSourceList)
                                {
                                    cached.sourcesFiles = item.GetFiles();
                                    cached.Sources = item.TaskSourceList;
                                    cached.filters = item.Filters;

                                    sourcesFiles = cached.sourcesFiles;
                                }
                                else
                                    sourcesFiles = cached.sourcesFiles;
                            }


                            foreach (string source in sourcesFiles)
                            {
                                // Matching is by substring on lowercased paths that end in a
                                // separator, so changes in subfolders also match but a sibling
                                // folder such as C:\Data2 does not. For example, source
                                // C:\Data\a.txt gives "c:\data\", which is contained in
                                // "c:\data\sub\" for a change to C:\Data\Sub\b.txt.
                                string sourceFolder = new System.IO.FileInfo(source).DirectoryName.ToLower().TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                                string changedPath = args.FullPath.ToLower();

                                // An existing file is matched by its folder; a path that is no
                                // longer a file, such as a deleted file or a folder, is matched on
                                // the path itself, so deleting C:\Data\a.txt gives
                                // "c:\data\a.txt\", which still contains "c:\data\".
                                if (System.IO.File.Exists(args.FullPath))
                                {
                                    if (
                                        (new System.IO.FileInfo(changedPath).DirectoryName + System.IO.Path.DirectorySeparatorChar).Contains(sourceFolder)
                                       )
                                    {
                                        matches = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if ((changedPath + System.IO.Path.DirectorySeparatorChar).Contains(sourceFolder))
                                    {
                                        matches = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (TaskIDs.Contains(item.ID))
                            matches = false;

                        // The ID is added before the worker starts, so further events for this
                        // task are skipped until w_RunWorkerCompleted removes it; a burst of
                        // changes thus yields one trigger.
                        if (matches)
                        {
                            TaskIDs.Add(item.ID);
                            BackgroundWorker w = new BackgroundWorker();
                            w.DoWork += new DoWorkEventHandler(w_DoWork);
                            w.RunWorkerCompleted += new RunWorkerCompletedEventHandler(w_RunWorkerCompleted);
                            w.RunWorkerAsync(item.ID);
                        }
                    }
        }

        /// <summary>
        /// Runs after the delay: logs the trigger, queues the task on Worker and only then frees
        /// its ID, so later changes can trigger it again. The result is the ID that w_DoWork passed
        /// through.
        /// </summary>
        void w_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Int64 taskID = (Int64)e.Result;
           OutPut.Write(new NotifyInfo() {DateCreated=DateTime.Now, Event=EBEvents.Task_Triggered, IsRestore=false,TaskID=taskID, Type=EventType.Information, Message=Translator.Constant.FileSystemWatcher_Changed});
            Worker.AddTask(taskID);
            lock (TaskIDs)
                TaskIDs.Remove(taskID);
        }

        /// <summary>
        /// Reloads the task to read its current delay and blocks this worker thread for that many
        /// seconds; for example a delay of 30 gives Sleep(30000), and a delay of 0 completes at
        /// once.
        /// </summary>
        void w_DoWork(object sender, DoWorkEventArgs e)
        {
            Int64 taskID = (Int64)e.Argument;
            Task t=new Task();
            t.Load(taskID);
            System.Threading.Thread.Sleep(t.TimeWorkFileSystemWatcher*1000);
            e.Result = taskID;
        }

        /// <summary>
        /// Queues every removable-drive task whose set criteria all equal the inserted drive's
        /// values; an empty criterion matches any drive, so a task with only a letter set runs for
        /// any drive given that letter, whatever its label or serial. Nothing happens when the
        /// sender is not a MyDiskInfo.
        /// </summary>
        void USBWorker_DriveInserted(object sender, EventArgs e)
        {
            USBWorker.MyDiskInfo info = sender as USBWorker.MyDiskInfo;
            var tasks = TaskService.GetRemovableTasks();
            if (info != null)
            {
                foreach (var item in tasks)
                {
                    bool matches = true;
                    if (item.DR_VolumeLetter != string.Empty && item.DR_VolumeLetter != info.Letter)
                        matches = false;

                    if (item.DR_VolumeLabel != string.Empty && item.DR_VolumeLabel != info.Label)
                        matches = false;

                    if (item.DR_VolumeSN != string.Empty && item.DR_VolumeSN != info.SerialNumber)
                        matches = false;

                    if (matches)
                    {
                        OutPut.Write(new NotifyInfo() { DateCreated = DateTime.Now, Event = EBEvents.Task_Triggered, IsRestore = false, TaskID = item.ID, Type = EventType.Information, Message = Translator.Constant.Smart_USB_Task });
                        Worker.AddTask(item.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Set on Task_Started and cleared on completion; tAnimation_Tick reads it to choose
        /// between cycling frames and the still icon.
        /// </summary>
        public bool Animation { get; set; }
        /// <summary>
        /// Current step in the seven-step frame cycle, from 0 to 6.
        /// </summary>
        public int AnimationIcoIndex { get; set; }

        /// <summary>
        /// Log messages since the latest Task_Started, in arrival order.
        /// </summary>
        public List<NotifyInfo> LogHistory { get; set; }

        /// <summary>
        /// Task_Started clears the history, so the history always begins with the latest start event.
        /// The e-mail's detailed log is built from it.
        /// </summary>
        void OutPut_LogMessage(object sender, EventArgs e)
        {
            // Messages arrive from the task threads; the tray icon, its tooltip and its balloon are
            // only touched on the form's thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(OutPut_LogMessage), sender, e);
                return;
            }
            // Messages whose sender is not a NotifyInfo are ignored.
            NotifyInfo info = sender as NotifyInfo;
            if (info != null)
            {
                if (info.Event == EBEvents.Task_Started)
                {
                    LogHistory.Clear();
                    Animation = true;
                }
                // The tooltip is kept to 50 characters: with a 60-character message the text is 73
                // long, so its first 47 characters plus "..." are shown. NotifyIcon rejects
                // tooltip texts of 64 or more characters.
                if (info.StateComplited != 0)
                {
                    string text="ExtraBackup: "+info.Message;
                    if (text.Length > 50)
                        text = text.Substring(0, 47)+"...";
                    notifyEB.Text = text;
                }
                if (info.Event == EBEvents.Task_Completed||info.Event==EBEvents.Task_CompitedWithFails)
                {
                    Animation = false;
                    notifyEB.Text = "ExtraBackup";
                }

                // Added before the alert checks, so the e-mail's detailed log for this message
                // already contains it.
                LogHistory.Add(info);

                {
                    // Alert settings are reloaded for each message, so changes take effect without
                    // a restart; a null setting means no alert for this event.
                    AlertSettings alerts = new AlertSettings();
                    alerts.LoadSettings();

                    AlertEventSetting alert = alerts.GetEventSetting(info);
                    if (alert != null)
                    {
                        ToolTipIcon icon;
                        switch (info.Type)
                        {
                            case EventType.Error:
                                icon = ToolTipIcon.Error;
                                break;
                            case EventType.Warnings:
                                icon = ToolTipIcon.Warning;
                                break;
                            default:
                                icon = ToolTipIcon.Info;
                                break;
                        }
                        //balloom
                        if (alert.ShowBalloon)
                            notifyEB.ShowBalloonTip(2000, "ExtraBackup", info.Message, icon);


                        //sound
                        if (alert.PlaySound && alert.FilePath != string.Empty)
                            try
                            {
                                // Any failure in playing the sound is swallowed, so the e-mail
                                // step below still runs.
                                if (this.InvokeRequired)
                                    this.Invoke((MethodInvoker)delegate
                                    {
                                        MySoundPlayer.Close();
                                        MySoundPlayer.Open(alert.FilePath);
                                        MySoundPlayer.Play();
                                    });
                                else
                                {
                                    MySoundPlayer.Close();
                                    MySoundPlayer.Open(alert.FilePath);
                                    MySoundPlayer.Play();
                                }
                            }
                            catch { }
                        // A start event's e-mail holds only its message and date; other events
                        // append every entry of LogHistory with its own date. Failures while
                        // building or starting the send are reported through FireEvent with this
                        // message's task ID; the outcome of the send itself arrives in
                        // cli_SendCompleted.
                        if (alert.SendEmail)
                            try
                            {
                                {
                                    var eSet = new EmailingSettings();
                                    eSet.LoadSettings();
                                    string body = info.Message + System.Environment.NewLine;
                                    body += "Date: " + info.DateCreated.ToString("dd.MM.yyyy HH:mm:ss") + System.Environment.NewLine;
                                    
                                    if (info.Event != EBEvents.Task_Started)
                                    {
                                        body += System.Environment.NewLine + "Detailed log:";
                                        foreach (var item in LogHistory)
                                        {
                                            body += System.Environment.NewLine;
                                            body += string.Format("Date: {0} - {1}", item.DateCreated.ToString("dd.MM.yyyy HH:mm:ss"), item.Message);
                                        }
                                    }
                                    MailMessage mail = new MailMessage(eSet.From, eSet.To, eSet.Subject, body);
                                    SmtpClient cli = new SmtpClient(eSet.SMTPServer, eSet.Port);
                                    if (eSet.Authentication)
                                        cli.Credentials = new NetworkCredential(eSet.UserName, eSet.Password);
                                    cli.SendCompleted += new SendCompletedEventHandler(cli_SendCompleted);
                                    // The message is passed as the user state so cli_SendCompleted
                                    // can dispose it along with the client.
                                    cli.SendAsync(mail, mail);
                                }
                            }
                            catch (Exception ex)
                            {
                                ExtraBackUpService.FireEvent(
                                    new NotifyInfo() { ExceptionDescription = ex.ToString(), Message = string.Format(Translator.Constant.Email_Sent_Error, ex.Message), DateCreated = DateTime.Now, IsRestore = info.IsRestore, TaskID = info.TaskID, Type = EventType.Error, Event = EBEvents.Exception_AlertEventSendEmail });
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the outcome of the asynchronous send through FireEvent; these reports carry no
        /// task ID.
        /// </summary>
        void cli_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The send has ended, so the message and the client are released.
            ((MailMessage)e.UserState).Dispose();
            ((SmtpClient)sender).Dispose();
            if (e.Error != null)
                ExtraBackUpService.FireEvent(
                                new NotifyInfo() { ExceptionDescription = e.Error.ToString(), Message = string.Format(Translator.Constant.Email_Sent_Error, e.Error.ToString()), DateCreated = DateTime.Now, Type = EventType.Error, Event = EBEvents.Exception_AlertEventSendEmail });
            else
                ExtraBackUpService.FireEvent(
                                new NotifyInfo() { Message = Translator.Constant.Email_Sent, Type = EventType.Information, Event = EBEvents.OnEmail_Sent });

            
        }

        /// <summary>
        /// Together with the Resize and Shown handlers this keeps the window from appearing: it
        /// starts minimized, and minimizing or showing it hides it, leaving only the tray icon.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            WindowState = FormWindowState.Minimized;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
                Hide();
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// With Animation on, each 200 ms tick shows tray_ico_1, 2, 1, 3, 1, 3, 1 in turn and wraps
        /// after index 6, so a full cycle takes 1.4 s; otherwise the first frame is set again on
        /// every tick.
        /// </summary>
        private void tAnimation_Tick(object sender, EventArgs e)
        {
            if (Animation)
            {
                switch (AnimationIcoIndex)
                {
                    case 0:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_1_cadr;
                        break;
                    case 1:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_2_cadr;
                        break;
                    case 2:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_1_cadr;
                        break;
                    case 3:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_3_cadr;
                        break;
                    case 4:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_1_cadr;
                        break;
                    case 5:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_3_cadr;
                        break;
                    case 6:
                        notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_1_cadr;
                        break;
                }
                AnimationIcoIndex++;
                if (AnimationIcoIndex == 7)
                    AnimationIcoIndex = 0;
            }
            else
                notifyEB.Icon = NORREMEX.ExtraBackup.Service.Properties.Resources.tray_ico_1_cadr;
        }

        /// <summary>
        /// The named mutex is opened only to learn whether another process holds it: createdNew
        /// true means none does, so ExtraBackup.exe is started with -about. Closing it at once
        /// keeps this process from holding the name itself.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool createdNew;
            Mutex testMutex = new Mutex(false, ConstantsSystem.MUTEX_INTERFACE, out createdNew);
            testMutex.Close();
            if (createdNew)
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtraBackup.exe");
                if (System.IO.File.Exists(path))
                    System.Diagnostics.Process.Start(path, "-about");
            }
            else
            {
                // Otherwise the interface executable is started again and FireAboutCallback is
                // raised; any failure in either is swallowed.
                try
                {
                    openInterfaceToolStripMenuItem_Click(null, null);
                    ExtraBackUpService.FireAboutCallback();
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts ExtraBackup.exe from the application folder; nothing happens when the file is
        /// absent.
        /// </summary>
        private void openInterfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtraBackup.exe");
            if (System.IO.File.Exists(path))
                System.Diagnostics.Process.Start(path);
        }
    }
}
