/*
 * Runs the main window on an STA thread with visual styles until it closes.
 */
using System;
using System.Windows.Forms;

namespace CdgCreator
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
