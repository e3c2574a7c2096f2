using System.Windows.Forms;
using System.Drawing;

namespace TelraDor
{
    /// <summary>
    /// Applies one font size and style to a control tree so every screen looks the same regardless
    /// of the display scaling.
    /// </summary>
    internal class class_DPIFix
    {
        
        public void SetFixedFont(Control control, float size, FontStyle fontStyle = FontStyle.Regular)
        {
            // set font of control and all childcontrols
            control.Font = new Font(control.Font.FontFamily, size, fontStyle);

            // check if controlls contains controlls
            foreach (Control c in control.Controls)
            {
                // leave these controlls untouched (cause of unknown problems)
                if (!c.GetType().ToString().Contains("MenuStrip") && !c.GetType().ToString().Contains("ToolStrip"))
                {
                    // Recursion runs before the selection reset, so nested containers are handled
                    // depth first; menu and tool strips and everything under them keep their own
                    // fonts.
                    SetFixedFont(c, size, fontStyle);
                    // clear selected text
                    TextBox t = c as TextBox;
                    // Setting a new font can leave the whole text selected; clearing the selection
                    // length avoids showing highlighted text.
                    if (t != null)
                        t.SelectionLength = 0;
                    ComboBox b = c as ComboBox;
                    if (b != null)
                        b.SelectionLength = 0;
                }
            }
        }
    }
}
