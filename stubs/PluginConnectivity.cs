// Stand-in of Xam.Plugin.Connectivity (Plugin.Connectivity), which the NuGet registry here does not serve:
// the members the app calls, doing the real checks on this machine's network.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static NetworkConnectivity Current { get; } = new NetworkConnectivity();
    }

    public class NetworkConnectivity
    {
        // True when a network interface other than loopback is up.
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);

        // A real TCP connection to host:port within msTimeout; false on any failure.
        public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
        {
            try
            {
                using var client = new TcpClient();
                using var timeout = new CancellationTokenSource(msTimeout);
                await client.ConnectAsync(host, port, timeout.Token);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
