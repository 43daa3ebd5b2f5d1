/*
 * Lists the toast styles, with Error at 0 and Email at 4.
 */
namespace BraneTro
{
    public enum ToastType
    {
        Error = 0,
        Success = 1,
        Info = 2,
        Warning = 3,
        Email = 4
    }
}
