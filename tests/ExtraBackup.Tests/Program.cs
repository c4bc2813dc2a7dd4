using System;
using System.Runtime.Remoting;
using NORREMEX.ExtraBackup.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExtraBackup.Tests
{
    /// <summary>
    /// Answers over remoting with the process it runs in.
    /// </summary>
    public class ProcessEcho : MarshalByRefObject
    {
        public int ProcessId()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }
    }

    /// <summary>
    /// The test assembly run as a program: "echo NAME" opens the channel NAME with
    /// Channels.RegisterChannel and serves ProcessEcho until its input closes; "watch ID" starts
    /// watching the task's sources with FileSystemWorker and ends. Copied as
    /// ExtraBackup.exe it plays the interface program that the tray menu starts, noting each start
    /// with its arguments in ExtraBackup.started beside it.
    /// </summary>
    public static class Program
    {
        public const string Started = "ExtraBackup.started";

        public static int Main(string[] args)
        {
            string exe = typeof(Program).Assembly.Location;
            if (System.IO.Path.GetFileName(exe) == "ExtraBackup.exe")
            {
                System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exe), Started), string.Join(" ", args) + "\n");
                return 0;
            }
            if (args.Length == 2 && args[0] == "echo")
            {
                Channels.RegisterChannel(args[1]);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ProcessEcho), "echo", WellKnownObjectMode.Singleton);
                Console.WriteLine("ready");
                Console.In.ReadToEnd();
                return 0;
            }
            if (args.Length == 2 && args[0] == "watch")
            {
                FileSystemWorker.ChangeTaskWather(long.Parse(args[1]));
                Console.WriteLine("watching");
                return 0;
            }
            return 1;
        }
    }
}
