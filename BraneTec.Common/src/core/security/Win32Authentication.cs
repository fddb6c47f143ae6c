#nullable enable
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;

namespace BraneTec.Common.core.security;

public static class Win32Authentication
    {
        //https://stackoverflow.com/questions/5343663/how-to-authenticate-against-the-active-directory-via-windows-c-sharp
        //https://stackoverflow.com/questions/92137/how-to-impersonate-another-user-in-c-sharp-net
        /// <summary>
        /// Represents a wrapper class for a token handle.
        /// </summary>
        public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            private SafeTokenHandle() : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return CloseHandle(handle);
            }
        }

        [Flags]
        private enum LogonType : uint
        {
            // This logon type is intended for high-performance servers to authenticate plaintext passwords.
            // The LogonUser function does not cache credentials for this logon type.
            Network = 3,

            // This logon type is intended for callers who will be impersonating a user. 
            // The new logon session has the same local identifier but uses different credentials for other network connections. 
            // This logon type is supported only by the LOGON32_PROVIDER_WINNT50 logon provider.
            // NOTE: Windows NT:  This value is not supported. 
            NewCredentials = 9
        }

        private enum LogonProvider : uint
        {
            WinNt50 = 3
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(
            string userName,
            string? domain,
            string password,
            LogonType logonType,
            LogonProvider logonProvider,
            out SafeAccessTokenHandle token);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool AuthenticateUser(string userName, string password)
        {
            string? domain = null;
            string[] parts = userName.Split('\\');
            if (parts.Length == 2)
            {
                domain = parts[0];
                userName = parts[1];
            }

            if (LogonUser(userName, domain, password, LogonType.Network,
                    LogonProvider.WinNt50, out var safeTokenHandle))
            {
                safeTokenHandle.Dispose();
                return true;
            }
            throw new Win32Exception();
        }

        /// <summary>
        /// Logs on to LogonUser and returns the user token. 
        /// Throws an exception if the user could not be authenticated.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>An instance of <see cref="SafeAccessTokenHandle"/> representing the user token.</returns>
        public static SafeAccessTokenHandle AuthenticateUserImpersonate(string userName, string password)
        {
            if (!LogonUser(userName, string.Empty, password, LogonType.NewCredentials,
                    LogonProvider.WinNt50, out var safeTokenHandle))
            {
                throw new Win32Exception();
            }

            return safeTokenHandle;
        }

        /// <summary>
        /// Logs on to LogonUser and returns the user token. 
        /// Throws an exception if the user could not be authenticated.
        /// </summary>
        /// <param name="userName">Domain\User</param>
        /// <param name="domain"></param>
        /// <param name="password">The password.</param>
        /// <returns>An instance of <see cref="SafeAccessTokenHandle"/> representing the user token.</returns>
        public static SafeAccessTokenHandle AuthenticateUserImpersonate(string userName, string? domain,
            string password)
        {
            if (!LogonUser(userName, domain, password, LogonType.NewCredentials,
                    LogonProvider.WinNt50, out var safeTokenHandle))
            {
                throw new Win32Exception();
            }

            return safeTokenHandle;
        }
    }
