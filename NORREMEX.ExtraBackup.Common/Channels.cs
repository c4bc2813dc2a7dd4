using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace NORREMEX.ExtraBackup.Common
{
    public static class Channels
    {
        public static IpcChannel RegisterChannel(string name)
        {
            Hashtable properties = new Hashtable();
            properties.Add("name", name);
            properties.Add("portName", name);
            // Only processes of the user who opens the channel may connect. The server side
            // still reads every type (TypeFilterLevel.Full), since the callbacks' delegates and
            // sinks travel in the messages.
            properties.Add("authorizedGroup", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
            IpcChannel result = new IpcChannel(
                properties,
                new BinaryClientFormatterSinkProvider(),
                serverProvider);
            ChannelServices.RegisterChannel(result);
            return result;
        }
    }
}
