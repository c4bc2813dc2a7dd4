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
    /// Channels.RegisterChannel and serves ProcessEcho until its input closes.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "echo")
            {
                Channels.RegisterChannel(args[1]);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ProcessEcho), "echo", WellKnownObjectMode.Singleton);
                Console.WriteLine("ready");
                Console.In.ReadToEnd();
                return 0;
            }
            return 1;
        }
    }
}
