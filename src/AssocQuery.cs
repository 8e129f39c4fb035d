/*
 * Looks up the executable registered to open http links, using the Shell association API, and
 * starts it with a given argument so that a URL opens in the default browser.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;


namespace TormeRa
{
    class AssocQuery
    {
        [DllImport("Shlwapi.dll", SetLastError = true)]
        private static extern uint AssocQueryString(
                  AssocF flags,
                  AssocStr str,
                  string pszAssoc,
                  string pszExtra,
                  [Out] StringBuilder pszOut,
                  [In, Out] ref uint pcchOut );

        public static void LaunchBrowser(string arg)
        {
            // platform invoked stuff
            uint cchOut = 1024;
            // The capacity matches cchOut, which tells the API how many characters it may write
            // into this buffer.
            StringBuilder pszOut = new StringBuilder((int)cchOut);
            // no flags
            AssocQueryString(0, AssocStr.Executable, "http", "open", pszOut, ref cchOut);
            Process.Start(pszOut.ToString(), arg);
        }
    };
}
