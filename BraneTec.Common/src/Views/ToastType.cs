/*
 * The three kinds of toast message: success, warning and error.
 */
namespace BraneTec.Common.Views
{
    public enum ToastType
    {
        Success,
        Warning,
        Error
    }
}
