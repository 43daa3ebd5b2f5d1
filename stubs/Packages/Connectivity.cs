// Stand-in for the Xam.Plugin.Connectivity package: really checks the network and whether a host answers on a port.
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        static int _checking;

        /// <summary>Reachability checks in flight; the platform host waits for them as it does for HTTP requests.</summary>
        public static int Checking => System.Threading.Volatile.Read(ref _checking);

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        public Task<bool> IsReachable(string host, int msTimeout = 5000) => IsRemoteReachable(host, 80, msTimeout);

        /// <summary>Accepts a host name or a whole URL; a URL's own port wins over the one given.</summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                host = uri.Host;
                port = uri.Port;
            }
            System.Threading.Interlocked.Increment(ref _checking);
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(host, port);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref _checking);
            }
        }
    }
}
