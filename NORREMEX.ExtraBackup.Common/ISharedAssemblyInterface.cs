/*
 * Contract between a task engine and its clients. Five events carry notifications, overwrite and
 * not-found requests, FTP password prompts and About calls out to subscribers. The methods take
 * task IDs, restore options, responses and FTP credentials in. GetExecutingTask returns a task ID
 * and uses its out flag to report whether that task is a restore.
 */
using System.Collections.Generic;

namespace NORREMEX.ExtraBackup.Common
{
	public interface ISharedAssemblyInterface
	{
		event NotifyCallback		Notify;
		event OverwriteCallback		Overwrite;
		event AboutCallback			About;
		event FTPPasswordCallback	FTPPassword;
		event NotFoundCallback		NotFound;

		void ExecuteTask(long TaskID);
        List<FileData> GetFiles(long TaskID);
        List<long> GetTasksInQueue();
        long GetExecutingTask(out bool IsRestore);
		void CreateRestoreTask(RestoreOptions options);
        void RemoveTaskFromQueue(long TaskID);
        void SetOverwriteResponse(OverwriteResponse response);
        void SetNotFoundResponse(NotFoundResponce response);
		void StopTask(long TaskID);
        void StopTasks(List<long> TaskIDs);
        void SetNewFTPAuthentication(bool status, string login, string password);
        void ChangeTaskWather(long taskID);
	}
}
