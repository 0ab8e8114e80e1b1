/*
 * Starts the app: turns on visual styles, then runs MainForm's message loop until that window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace DS400
{
    static class Program
    {
        /// <summary>
        /// Starts the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any control is created, hence before new MainForm().
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
