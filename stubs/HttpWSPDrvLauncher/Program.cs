// Stand-in for HttpWSPDrvLauncher.exe, the launcher that ObsaLia's "Auto Launch at Startup" Run
// entry names: it only starts ObsaLia.exe from its own folder.
using System;
using System.Diagnostics;
using System.IO;

namespace HttpWSPDrvLauncher
{
    static class Program
    {
        static void Main()
        {
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObsaLia.exe"));
        }
    }
}
