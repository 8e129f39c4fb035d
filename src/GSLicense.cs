/*
 * Declares static bindings to six functions in format.dll. Format1 takes a path string, and
 * Format5 and Format6 take a caller-allocated buffer pointer, its size and a count passed by
 * reference that the native side may update.
 */
using System;
using System.Runtime.InteropServices;

namespace TormeRa
{
    class GSLicense
    {
        [DllImport("format.dll")]
        public static extern uint Format1(string path);

        [DllImport("format.dll")]
        public static extern double Format2();

        [DllImport("format.dll")]
        public static extern double Format3();

        [DllImport("format.dll")]
        public static extern int Format4();

        [DllImport("format.dll")]
        public static extern bool Format5(IntPtr orderNumber, uint numChars, ref uint charsNeeded);

        [DllImport("format.dll")]
        public static extern bool Format6(IntPtr email, uint numChars, ref uint charsNeeded);
    }
}
