/*
 * Exposes a single read-only flag that reports whether the network is reachable.
 */
namespace BraneTro.Service.Interface
{
    public interface INetworkConnection
    {
        #region [ Getters ]
        bool IsConnected { get; }
        #endregion
    }
}
