using System;
using System.Windows.Forms;

namespace TortaZo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Forces TLS 1.2 process-wide before any web request, and stops requests with a body
            // from waiting for a 100-Continue reply.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.Expect100Continue = false;
            Application.EnableVisualStyles();
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until LauncherForm closes.
            Application.Run(new LauncherForm());
        }
    }
}
