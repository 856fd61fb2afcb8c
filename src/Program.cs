/*
 * Starts the application with visual styles and the main MDI window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace MPI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new mdiMPI());
        }
    }
}
