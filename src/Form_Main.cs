#nullable disable

using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelraDor
{
    /// <summary>
    /// Main window: loads the settings, shows every text in the chosen language and offers the
    /// language choice and the help.
    /// </summary>
    class Form_Main : Form
    {
        class_RegistryCom myRegCom = new class_RegistryCom();
        class_LanguageFunctions myLangFunc = new class_LanguageFunctions();
        class_DPIFix myDPIFix = new class_DPIFix();

        internal Label lbl_Language = new Label();
        internal ComboBox cB_Language = new ComboBox();
        internal Button btn_Help = new Button();

        public Form_Main()
        {
            // loads the settings; the first start writes the defaults
            myRegCom.getRegKey();
            myLangFunc.Sel_language = myRegCom.Val_Language;

            lbl_Language.SetBounds(12, 16, 90, 20);
            cB_Language.SetBounds(110, 12, 120, 24);
            cB_Language.DropDownStyle = ComboBoxStyle.DropDownList;
            cB_Language.Items.AddRange(new object[] { "Deutsch", "English" });
            cB_Language.SelectedIndex = myRegCom.Val_Language == "german" ? 0 : 1;
            cB_Language.SelectedIndexChanged += cB_Language_SelectedIndexChanged;
            btn_Help.SetBounds(250, 10, 100, 28);
            btn_Help.Image = Properties.Resources.question_red;
            btn_Help.ImageAlign = ContentAlignment.MiddleLeft;
            btn_Help.Click += btn_Help_Click;

            Controls.AddRange(new Control[] { lbl_Language, cB_Language, btn_Help });
            ClientSize = new Size(370, 50);
            setLanguage();
            myDPIFix.SetFixedFont(this, 9f);
        }

        /// <summary>
        /// Gives every control its text in the selected language.
        /// </summary>
        void setLanguage()
        {
            Text = myLangFunc.getLanguageElement("Form_Main", "TelraDor CAN-Analyser");
            lbl_Language.Text = myLangFunc.getLanguageElement("lbl_Language", "Sprache");
            btn_Help.Text = myLangFunc.getLanguageElement("btn_Help", "Hilfe");
        }

        void cB_Language_SelectedIndexChanged(object sender, EventArgs e)
        {
            myRegCom.Val_Language = cB_Language.SelectedIndex == 0 ? "german" : "english";
            myLangFunc.Sel_language = myRegCom.Val_Language;
            setLanguage();
        }

        void btn_Help_Click(object sender, EventArgs e)
        {
            MessageBox.Show(myRegCom.Val_Language == "german" ? Properties.Resources.instructions_de : Properties.Resources.instructions_en, btn_Help.Text);
        }
    }
}
