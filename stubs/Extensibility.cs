// Stand-in for Extensibility.IDTExtensibility2, the interface through which Outlook starts and
// stops an add-in: the members the example host calls.
using System;

namespace Extensibility
{
    public enum ext_ConnectMode { ext_cm_Startup = 1 }
    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0 }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
    }
}
