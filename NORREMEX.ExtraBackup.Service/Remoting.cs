/*
 * Hosts and reaches the backup service through .NET IPC remoting. OpenChannel registers a server
 * channel under the name "ExtraBackupService" and publishes ExtraBackUpService at that object URI.
 * SendTask opens a client channel, gets a proxy for that object and asks it to run one task.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using NORREMEX.ExtraBackup.Service.DataBase.FilesDataBaseDataSetTableAdapters;
using NORREMEX.ExtraBackup.Common;
using NORREMEX.ExtraBackup.Service.Tasks;

namespace NORREMEX.ExtraBackup.Service
{
    public class Remoting
    {

        public static void OpenChannel()
        {
            Console.WriteLine("Starting server!!!");

            Common.Channels.RegisterChannel("ExtraBackupService");
            // Singleton mode makes every client call, including those from SendTask, reach one
            // shared ExtraBackUpService instance in the server process.
            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(ExtraBackUpService),
                "ExtraBackupService",
                WellKnownObjectMode.Singleton);

            Console.WriteLine("Started server");

        }

        public static void SendTask(long taskID)
        {
            IpcClientChannel ipcChannel = new IpcClientChannel();
            // A second call in the same process uses the channel the first one registered.
            if (ChannelServices.GetChannel(ipcChannel.ChannelName) == null)
                ChannelServices.RegisterChannel(ipcChannel, false);
            // GetObject only builds a proxy and does not contact the server; the last part of the
            // URI must match the object name published in OpenChannel.
            ExtraBackUpService service =
            (ExtraBackUpService)Activator.GetObject(
// Type of object to create.
                typeof(NORREMEX.ExtraBackup.Service.ExtraBackUpService),
            "ipc://ExtraBackupService/ExtraBackupService");

            // The call runs in the server process, so a missing or unreachable server shows up as
            // an exception here rather than at GetObject.
            service.ExecuteTask(taskID);

        }
    }
}
