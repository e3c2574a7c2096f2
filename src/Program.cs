using System;
using System.Windows.Forms;

namespace TelraDor
{
    static class Program
    {
        /// <summary>
        /// Sets the program name, from which every registry path is built, and runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            class_RegistryCom.Programmname = "TelraDor";
            Application.Run(new Form_Main());
        }
    }
}
