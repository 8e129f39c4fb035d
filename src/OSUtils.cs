/*
 * Builds the security descriptor used when the log and settings files are created: a single rule
 * that allows full control to the world SID (Everyone). Also reports whether the system is NT
 * version 5.0.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace TormeRa
{
    class OSUtils
    {
        public static FileSecurity EveryoneAllowFullControl()
        {
            FileSystemRights rights = FileSystemRights.FullControl;
            FileSystemAccessRule everyoneAllowFSAccessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), rights, AccessControlType.Allow);
            FileSecurity fSecurity = new FileSecurity();
            fSecurity.SetAccessRule(everyoneAllowFSAccessRule);
            return fSecurity;
        }

        // DIAGNOSTIC
        public static bool IsWin2000()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            // Any other NT version, such as 5.1, returns false.
            return (os.Version.Major == 5 && os.Version.Minor == 0);
        }
    }
}
