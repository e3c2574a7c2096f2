/*
 * Builds the main window in code and routes every action through a few helper instances. Settings
 * are read from the registry first, and the stored language then drives every caption through
 * class_LanguageFunctions. The serial controls hand their work to one class_SerialCommunication
 * instance, which searches, connects, switches the stream and closes. After a connect, a 100 ms
 * timer polls that instance and appends what arrived to the text box. Each serial handler ends
 * with showStatus, so the status line follows isSerialOpen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelraDor
{
    /// <summary>
    /// Main window: loads the settings, shows every text in the chosen language and offers the
    /// language choice, the help and the serial device jobs.
    /// </summary>
    class Form_Main : Form
    {
        /// <summary>
        /// The serial instance holds the port list, the open port and the receive buffer that all
        /// the handlers below share.
        /// </summary>
        class_RegistryCom myRegCom = new class_RegistryCom();
        class_LanguageFunctions myLangFunc = new class_LanguageFunctions();
        class_DPIFix myDPIFix = new class_DPIFix();
        class_SerialCommunication mySerialCom = new class_SerialCommunication();

        internal Label lbl_Language = new Label();
        internal ComboBox cB_Language = new ComboBox();
        internal Button btn_Help = new Button();
        ComboBox cB_Port = new ComboBox();
        Button btn_Search = new Button();
        Button btn_Connect = new Button();
        Button btn_Disconnect = new Button();
        CheckBox ckB_Receive = new CheckBox();
        Label lbl_Transceiver = new Label();
        NumericUpDown nUD_Transceiver = new NumericUpDown();
        Label lbl_Device = new Label();
        Label lbl_Status = new Label();
        TextBox tB_Received = new TextBox();
        Timer timer_Receive = new Timer();

        public Form_Main()
        {
            // loads the settings; the first start writes the defaults
            myRegCom.getRegKey();
            // The stored value is passed on unchanged; on a first start it is "undefined".
            myLangFunc.Sel_language = myRegCom.Val_Language;

            lbl_Language.SetBounds(12, 16, 90, 20);
            cB_Language.SetBounds(110, 12, 120, 24);
            cB_Language.DropDownStyle = ComboBoxStyle.DropDownList;
            cB_Language.Items.AddRange(new object[] { "Deutsch", "English" });
            // Anything but "german", the first-start "undefined" included, selects English. The
            // index is set before the handler is attached, so this start-up choice is not written
            // back and "undefined" stays stored.
            cB_Language.SelectedIndex = myRegCom.Val_Language == "german" ? 0 : 1;
            cB_Language.SelectedIndexChanged += cB_Language_SelectedIndexChanged;
            btn_Help.SetBounds(250, 10, 100, 28);
            btn_Help.Image = Properties.Resources.question_red;
            btn_Help.ImageAlign = ContentAlignment.MiddleLeft;
            btn_Help.Click += btn_Help_Click;

            cB_Port.SetBounds(12, 50, 218, 24);
            cB_Port.DropDownStyle = ComboBoxStyle.DropDownList;
            cB_Port.Items.AddRange(mySerialCom.SerialPortSearch().ToArray());
            btn_Search.SetBounds(240, 48, 100, 28);
            btn_Search.Click += btn_Search_Click;
            btn_Connect.SetBounds(350, 48, 100, 28);
            btn_Connect.Click += btn_Connect_Click;
            btn_Disconnect.SetBounds(460, 48, 100, 28);
            btn_Disconnect.Click += btn_Disconnect_Click;
            ckB_Receive.SetBounds(12, 88, 120, 24);
            ckB_Receive.CheckedChanged += ckB_Receive_CheckedChanged;
            lbl_Transceiver.SetBounds(140, 92, 90, 20);
            nUD_Transceiver.SetBounds(240, 88, 60, 24);
            nUD_Transceiver.ValueChanged += nUD_Transceiver_ValueChanged;
            lbl_Device.SetBounds(310, 92, 250, 20);
            lbl_Status.SetBounds(12, 124, 548, 20);
            tB_Received.SetBounds(12, 150, 548, 220);
            tB_Received.Multiline = true;
            tB_Received.ReadOnly = true;
            tB_Received.ScrollBars = ScrollBars.Vertical;
            timer_Receive.Interval = 100;
            timer_Receive.Tick += timer_Receive_Tick;

            Controls.AddRange(new Control[] { lbl_Language, cB_Language, btn_Help, cB_Port, btn_Search, btn_Connect,
                btn_Disconnect, ckB_Receive, lbl_Transceiver, nUD_Transceiver, lbl_Device, lbl_Status, tB_Received });
            ClientSize = new Size(572, 382);
            // This runs after the controls are added and after Sel_language is set, so the first
            // captions are already in the stored language. The 9 point font is applied last, to
            // every nested control.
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
            btn_Search.Text = myLangFunc.getLanguageElement("btn_Search", "Suchen");
            btn_Connect.Text = myLangFunc.getLanguageElement("btn_Connect", "Verbinden");
            btn_Disconnect.Text = myLangFunc.getLanguageElement("btn_Disconnect", "Trennen");
            ckB_Receive.Text = myLangFunc.getLanguageElement("ckB_Receive", "Empfangen");
            lbl_Transceiver.Text = myLangFunc.getLanguageElement("lbl_Transceiver", "Transceiver");
            showStatus();
        }

        void showStatus()
        {
            // The prefix is translated, but the state from isSerialOpen is shown as returned, e.g.
            // "Verbindung: closed".
            lbl_Status.Text = myLangFunc.getLanguageElement("lbl_Status", "Verbindung") + ": " + mySerialCom.isSerialOpen();
        }

        void cB_Language_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Writing through the setter stores the choice, so the next start opens in that
            // language.
            myRegCom.Val_Language = cB_Language.SelectedIndex == 0 ? "german" : "english";
            myLangFunc.Sel_language = myRegCom.Val_Language;
            setLanguage();
        }

        void btn_Help_Click(object sender, EventArgs e)
        {
            // Anything but "german" gets the English instructions; the caption reuses the already
            // translated button text.
            MessageBox.Show(myRegCom.Val_Language == "german" ? Properties.Resources.instructions_de : Properties.Resources.instructions_en, btn_Help.Text);
        }

        void btn_Search_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The port list is reset before the automatic search. cB_Port is then rebuilt from
            // get_ports, so its indexes match what connectPort expects.
            mySerialCom.reset_ports();
            mySerialCom.SerialAutoSearch(true);
            cB_Port.Items.Clear();
            foreach (string[] port in mySerialCom.get_ports())
                cB_Port.Items.Add((port[0] + " " + port[1]).Trim());
            Cursor = Cursors.Default;
            showStatus();
        }

        void btn_Connect_Click(object sender, EventArgs e)
        {
            // only an entry of the search can be connected
            if (cB_Port.SelectedIndex < 0 || cB_Port.SelectedIndex >= mySerialCom.get_ports().Count)
            {
                lbl_Device.Text = myLangFunc.getLanguageElement("lbl_Device_noPort", "Kein gesuchter Anschluss gewählt");
                return;
            }
            Cursor = Cursors.WaitCursor;
            string deviceType = mySerialCom.connectPort(cB_Port.SelectedIndex);
            // The serial number comes from the port just opened; with no open port it is empty.
            lbl_Device.Text = myLangFunc.getLanguageElement("lbl_Device", "Gerät") + ": " + deviceType + " " + mySerialCom.getSerialNumber();
            // Polling starts here, but frames only arrive once ckB_Receive switches the stream on.
            timer_Receive.Start();
            Cursor = Cursors.Default;
            showStatus();
        }

        void ckB_Receive_CheckedChanged(object sender, EventArgs e)
        {
            mySerialCom.controlCANMessageSend(ckB_Receive.Checked);
            showStatus();
        }

        void nUD_Transceiver_ValueChanged(object sender, EventArgs e)
        {
            // The NumericUpDown keeps its default 0 to 100 range with no decimals, so the cast to
            // int loses nothing.
            mySerialCom.setTransceiver((int)nUD_Transceiver.Value);
            showStatus();
        }

        void btn_Disconnect_Click(object sender, EventArgs e)
        {
            // The timer is stopped before the port closes, so no further ticks poll it.
            timer_Receive.Stop();
            mySerialCom.closeSerialPort();
            showStatus();
        }

        void timer_Receive_Tick(object sender, EventArgs e)
        {
            mySerialCom.readSerialData();
            // The buffer is read and then cleared, so each chunk is appended once. readSerialData
            // before it adds what arrived since the last tick.
            string received = mySerialCom.getBuffer();
            mySerialCom.resetBuffer();
            tB_Received.AppendText(received);
        }
    }
}
