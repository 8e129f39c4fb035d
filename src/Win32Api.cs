/*
 * Wraps two platform services: a kernel32 GetVolumeInformation import that returns the serial
 * number, component length and flags through ref parameters, and a helper that casts a CSIDL
 * number to Environment.SpecialFolder for Environment.GetFolderPath.
 */
using System;
using System.Runtime.InteropServices;

namespace TormeRa
{
    class Win32Api
    {
        [DllImport("kernel32")]
        public static extern bool GetVolumeInformation(string rootPathName, IntPtr volumeNameBuffer, int volumeNameSize,
            ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags,
            IntPtr fileSystemNameBuffer, int fileSystemNameSize);

        // The CSIDL_ values are the values of Environment.SpecialFolder
        public static string GetSpecialFolderPath(int csidl)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)csidl);
        }
    }
}
