/*
 * Lists what to do with an order on reconnect; Save is 0 and later members count upward.
 */
namespace BraneTro.Models.Response
{
    #region [ OrderReconnectAction ]
    public enum OrderReconnectAction
    {
        Save = 0,
        SaveAndSend,
        SendRequisition,
        AddStocksToWhiteboard,
        SaveAndAddToWhiteboard,
        SendOnly
    }
    #endregion
}
