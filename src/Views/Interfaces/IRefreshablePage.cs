/*
 * Marks a page whose NeedRefresh flag can be set and read before calling Refresh.
 */
namespace BraneTro.Views.Interfaces
{
    public interface IRefreshablePage
    {
        bool NeedRefresh { get; set; }
        void Refresh();
    }
}
