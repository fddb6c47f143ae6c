/*
 * Declares one parameterless void operation, ExtractTokenAndRegister, for implementations.
 */
namespace BraneTec.Common.Services.Push
{
    public interface IPushNotificationRegister
    {
        void ExtractTokenAndRegister();
    }
}
