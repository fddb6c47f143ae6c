/*
 * Derives a stable device Guid by hashing the host token that the platform notifier service
 * supplies.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneTec.Common.core.utils
{
    public class HostEnvironment
    {
        /// <summary>
        ///     Метод возвращает ид устройства на основе токена хоста, полученного от платформы
        /// </summary>
        public static Guid GetHostId(string path = null)
        {
            var local = string.Empty;

            try
            {
                // If resolving the service or calling GetHostToken throws, the fixed fallback
                // string below is hashed instead, so every device that fails here gets the same
                // Guid.
                local = DependencyService.Get<BraneTec.Common.core.platform.IPlatformNotifier>().GetHostToken();
            }
            catch { local = "00000000-0000-0000-0000-000000000000"; }
            
            // MD5 yields exactly 16 bytes, which is the length the Guid constructor requires. The
            // same token string therefore always maps to the same Guid under the platform's
            // default encoding.
            return new Guid(MD5.Create().ComputeHash(Encoding.Default.GetBytes(local)));
        }
    }
}
