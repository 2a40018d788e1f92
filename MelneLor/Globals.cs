using System.Diagnostics;
using System.Security.Principal;

namespace MelneLor
{
    static class Globals
    {
        /// <summary>
        /// Whether this process runs elevated.
        /// </summary>
        public static bool IsCurrentAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Starts this exe again, elevated. A declined prompt throws Win32Exception 1223 to the
        /// caller.
        /// </summary>
        public static void StartAdmin()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
            {
                UseShellExecute = true,
                Verb = "runas",
            };
            Process.Start(startInfo);
        }
    }
}
