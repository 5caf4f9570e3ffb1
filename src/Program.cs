using System;
using System.Threading;
using System.Windows.Forms;

namespace TranSyncDesktop
{
    static class Program
    {
        /// <summary>
        /// The main entry point: runs the main window until it sets die on closing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            frmTranSyncDesktop frm = new frmTranSyncDesktop();
            frm.Show();
            while (frm.die == 0)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
