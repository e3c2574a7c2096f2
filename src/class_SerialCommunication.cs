/*
 * Finds and talks to devices on serial ports using text commands that end in a newline, reading
 * each reply up to the next "\n". SerialAutoSearch opens each port in turn through SerialConnect,
 * which sends a handshake line and treats a reply containing "-Device-" as a device. For every
 * port it records a label and the controller version in allPorts. connectPort then opens the entry
 * a caller picks from that list and leaves it open. readSerialData appends incoming text to a
 * static buffer exposed by getBuffer and resetBuffer, and closeSerialPort ends the session.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace TelraDor
{
    class class_SerialCommunication
    {
        class_LanguageFunctions myLangFunc = new class_LanguageFunctions();
        private string receivedLine;
        private SerialPort serialPort;
        /// <summary>
        /// Each probe and connection opens at this rate with 8 data bits, no parity and one stop
        /// bit.
        /// </summary>
        private int usedBaudRate = 2000000;

        /// <summary>
        /// Also the divisor of the fill percentage in readSerialData.
        /// </summary>
        int ReadBufferSize = 12000;
        int WriteBufferSize = 4096;
        int ErrCountMax = 50;
        /// <summary>
        /// One failure counter shared by readSerialData, getControllerCodeVersion and
        /// getSerialNumber; it is reset only when it passes ErrCountMax, never after a success.
        /// </summary>
        int ErrCount;
        int bufferUsage = 0;
        /// <summary>
        /// Static, so all instances append to and read the same text.
        /// </summary>
        static string serialBufferString = ""; // all received data

        public void resetBuffer()
        {
            serialBufferString = "";
        }
        public string getBuffer()
        {
            return serialBufferString;
        }

        List<string[]> allPorts = new List<string[]>(); // 0 = port + device type, 1 = software version
        int selectedPort = -1;

        /// <summary>
        /// With detect, the result holds a single array of raw port names, unsorted and without
        /// labels or versions; without it, the caller gets the allPorts list itself rather than a
        /// copy.
        /// </summary>
        public List<string[]> get_ports(bool detect = false)
        {
            if (detect)
            {
                List<string[]> resultList = new List<string[]>();
                resultList.Add(SerialPort.GetPortNames().Distinct().ToArray());
                return resultList;
            }
            return (allPorts);
        }
        public void reset_ports()
        {
            allPorts.Clear();
        }
        public int get_selectedPort()
        {
            return selectedPort;
        }
        /// <summary>
        /// Clears allPorts but only returns the sorted names; allPorts stays empty until
        /// SerialAutoSearch fills it.
        /// </summary>
        public List<string> SerialPortSearch()
        {
            reset_ports();
            // Sorting by length first, then by name, so COM10 comes after COM9; names with any other
            // prefix sort the same way.
            return SerialPort.GetPortNames().Distinct().OrderBy(c => c.Length).ThenBy(c => c).ToList();
        }

        // search for hardware, return hardware type
        public string SerialAutoSearch(bool tryConnect)
        {
            // allPorts is not cleared here, so a second call appends after the first call's
            // entries unless reset_ports or SerialPortSearch runs in between.
            List<string> portNames = SerialPort.GetPortNames().Distinct().OrderBy(c => c.Length).ThenBy(c => c).ToList();
            string hardwareType = "";
            // With tryConnect false no port is opened, so every port is listed as unknown and ""
            // is returned.
            foreach (string port in portNames)
            {
                // extract deviceType and transceiver
                string portType = tryConnect ? SerialConnect(port, true) : string.Empty;

                // if there is a deviceType
                if (portType != string.Empty)
                {
                    hardwareType = portType;
                    allPorts.Add(new string[] { port + " (" + portType + ")", "" });
                    // get software version
                    int ctrlr_version = getControllerCodeVersion();
                    // getControllerCodeVersion returns 0 on failure, so a value below 1000 counts
                    // as no answer. The first call plus up to 10 retries makes at most 11
                    // requests, and whatever the last one returned, 0 included, is stored as text.
                    int i = 0;
                    while (ctrlr_version < 1000 && i < 10) // runs until communication is established or 10 failed attempts
                    {

                        ctrlr_version = getControllerCodeVersion();
                        i++;
                    }
                    allPorts[allPorts.Count - 1][1] = ctrlr_version.ToString();
                }

                // any port that was not recognized as one of our devices
                else
                {
                    allPorts.Add(new string[] { port + " (Unknown device)", "" });
                }
                // Every port is closed after probing, a found device included, so connectPort must
                // open it again.
                closeSerialPort();
            }
            // The type of the last port with a device is returned, "" if no port had one.
            return hardwareType;

        }

        public string isSerialOpen()
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen) return "alive";
                else return "closed";
            }
            else return "closed";
        }

        public void closeSerialPort()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                // Tells the device to end the session and waits until that line has left the output
                // buffer before the local buffers are dropped and the port is closed.
                serialPort.WriteLine("CAN_closeCON_"); // close connection to controller
                // Waits at most WriteTimeout loop passes of one Sleep(1) each, so the wait ends
                // even if the output never drains.
                for (int i = 0; serialPort.BytesToWrite > 0 && i < serialPort.WriteTimeout; i++) Thread.Sleep(1);
                ResetSerialPort();
                serialPort.Close();
            }
        }

        // connects to the get_ports() entry at index and keeps the port open, returns the device type
        public string connectPort(int index)
        {
            selectedPort = index;
            // Labels look like "COM3 (...)", so the text before the first space is the port name;
            // an index outside allPorts throws.
            return SerialConnect(allPorts[index][0].Split(' ')[0], false);
        }

        // returns the device type of a valid device
        private string SerialConnect(string port, bool automaticSearch)
        {
            // Ends any previous session first, because serialPort is replaced by a new object
            // right below.
            closeSerialPort();
            serialPort = new SerialPort(port, usedBaudRate, Parity.None, 8, StopBits.One);
            serialPort.PortName = port;
            serialPort.DtrEnable = true;
            serialPort.RtsEnable = true;
            serialPort.ReadTimeout = 5000;
            serialPort.WriteTimeout = 2500;
            serialPort.WriteBufferSize = WriteBufferSize;
            serialPort.ReadBufferSize = ReadBufferSize;

            try
            {
                // If Open throws, "" is returned without any handshake attempt.
                serialPort.Open(); } 
            catch
            { return string.Empty; }


            receivedLine = string.Empty;
            bool isValidDevice = false;

            // Up to three handshake attempts; any exception in one attempt, such as a read
            // timeout, closes and disposes the port and moves on to the next attempt.
            for (int i = 3; !isValidDevice && i > 0; i--)
            {
                try
                {
                    if (!serialPort.IsOpen)
                        serialPort.Open();
                    
                        // Each attempt waits 2.5 s before sending the handshake, and the reply
                        // must then arrive within the 5 s ReadTimeout.
                        Thread.Sleep(2500);

                        string[] canSpeed = new string[2] { "500", "500" };
                        string[] canMode = new string[2] { "normal", "normal" };

                        int ActCAN = 0;

                        int UserOptions = 0;

                        // Both channel values are equal here, so the combined form is sent with
                        // channel 0: "CAN_AnalyserV1.0X500X0XnormalX0X0".
                        if (canSpeed[0] == canSpeed[1] && canMode[0] == canMode[1]) 
                        {
                            serialPort.WriteLine("CAN_AnalyserV1.0X" + canSpeed[0] + "X0X" + canMode[0] + "X" + ActCAN.ToString() + "X" + UserOptions.ToString());
                            receivedLine = serialPort.ReadTo("\n").Replace('\n', ' ').Trim();
                        }
                        else
                        {
                            // CAN_1
                            serialPort.WriteLine("CAN_AnalyserV1.0X" + canSpeed[0] + "X1X" + canMode[0] + "X" + ActCAN.ToString() + "X" + UserOptions.ToString());
                            receivedLine = serialPort.ReadTo("\n").Replace('\n', ' ').Trim();
                            // CAN_2
                            serialPort.WriteLine("CAN_AnalyserV1.0X" + canSpeed[1] + "X2X" + canMode[1] + "X" + ActCAN.ToString() + "X" + UserOptions.ToString());
                            receivedLine = receivedLine.Split(new string[] { "--> Send" }, StringSplitOptions.None)[0] + "|| " +
                                serialPort.ReadTo("\n").Split('@')[1].Replace('\n', ' ').Trim();

                        }
                    
                    // A result greater than 0 requires "-Device-" to follow at least one
                    // character; a match at the very start does not count.
                    if (receivedLine.IndexOf("-Device-") > 0)
                    {
                        i = -1;
                        // The type is "CAN" plus the trimmed text between the first and second
                        // capital N; a reply "x-Device-N2" gives "CAN2". The port stays open.
                        return "CAN" + receivedLine.Split('N')[1].Trim();
                    }
                }
                // if no serial communication / no deviceType
                catch (Exception)
                { serialPort.Close(); serialPort.Dispose(); }
            }

            // Reached when all three attempts failed or none got a device reply.
            return string.Empty;
        }

        public void readSerialData()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                if (serialPort.BytesToRead > 0)
                {
                    try
                    {
                        // calculate percentage buffer fill level
                        bufferUsage = serialPort.BytesToRead * 100 / serialPort.ReadBufferSize;

                        // Example: 6000 bytes waiting in the 12000-byte buffer gives
                        // 6000*100/12000 = 50; the clamp keeps the result between 0 and 100.
                        if (bufferUsage > 100) { bufferUsage = 100; }
                        else if (bufferUsage < 0) { bufferUsage = 0; }

                        // ReadExisting takes everything received so far, so the buffer keeps
                        // growing until resetBuffer is called.
                        serialBufferString += serialPort.ReadExisting();

                    }
                    catch (Exception)
                    {
                        // The first 50 failures only count up; the 51st closes the port and
                        // replaces the whole buffer with "ERROR1".
                        if (ErrCount < ErrCountMax) { ErrCount++; }
                        else
                        {
                            ErrCount = 0;
                            closeSerialPort();
                            serialBufferString = "ERROR1";
                        }
                    }

                }
            }
        }

        // get the code version of the controller
        public int getControllerCodeVersion()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                try
                {
                    serialPort.WriteLine("CAN_getVersion_");
                    try
                    {
                        // Any reply that is not a whole number within the Int16 range throws and
                        // ends as 0, so 0 stands for no valid version.
                        return Convert.ToInt16(serialPort.ReadTo("\n").Replace('\n', ' ').Trim()); // might throw error because text is not only numbers or numbers at all
                    }
                    catch (Exception)
                    {
                        // Whether or not the limit is reached, the method ends with 0.
                        if (ErrCount < ErrCountMax) { ErrCount++; }
                        else { ErrCount = 0; return 0; }
                    }
                }
                catch (Exception)
                {

                }

            }
            return 0;
        }
        public string getSerialNumber()
        {
            if (serialPort != null)
            {
                if ((serialPort.IsOpen))
                {
                    try
                    {
                        serialPort.WriteLine("CAN_getSerNum_");
                        try
                        {
                            // A failed write or read leads to "" instead of a serial number.
                            return serialPort.ReadTo("\n").Replace('\n', ' ').Trim();
                        }
                        catch (Exception)
                        {
                            if (ErrCount < ErrCountMax) { ErrCount++; }
                            else { ErrCount = 0; return ""; }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return "";
        }

        public void controlCANMessageSend(bool sendOn)
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    try
                    {
                        // Write errors are swallowed, so a failed command gives the caller no
                        // sign.
                        if (sendOn) serialPort.WriteLine("StaR_");
                        else serialPort.WriteLine("StoR_");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void setTransceiver(int transceiver)
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    // Unlike the other commands, this write has no try, so a write failure reaches
                    // the caller.
                    serialPort.WriteLine("STR_" + transceiver.ToString());
                }
            }
        }
        public void ResetSerialPort()
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    // Drops unread input and unsent output before the object is disposed; a closed
                    // or null port is left alone.
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    serialPort.Dispose();

                } 
            }
        }
    }
}
