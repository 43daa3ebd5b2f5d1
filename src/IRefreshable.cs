/*
 * Declares a single parameterless Refresh contract for objects that can reload themselves.
 */
namespace BraneTro
{
    public interface IRefreshable
    {
        void Refresh();
    }
}
