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
            properties.Add("typeFilterLevel", "Full");
            IpcChannel result = new IpcChannel(
                properties,
                new BinaryClientFormatterSinkProvider(properties, null),
                new BinaryServerFormatterSinkProvider(properties, null));
            ChannelServices.RegisterChannel(result);
            return result;
        }
    }
}
