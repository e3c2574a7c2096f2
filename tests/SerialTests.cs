using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelraDor;
using Xunit;

namespace TelraDor.Tests
{
    /// <summary>
    /// Runs through stubs/with-analyser: the stand-in analyser answers on /dev/ttyUSB0.
    /// </summary>
    public class SerialTests
    {
        /// <summary>
        /// Clears the buffer, then sleeps and reads in 50 ms steps. getBuffer keeps everything read
        /// since the clear, so a 600 ms call returns what twelve reads gathered.
        /// </summary>
        static string receiveFor(class_SerialCommunication serialCom, int milliseconds)
        {
            serialCom.resetBuffer();
            for (int waited = 0; waited < milliseconds; waited += 50)
            {
                Thread.Sleep(50);
                serialCom.readSerialData();
            }
            return serialCom.getBuffer();
        }

        [Fact]
        public void SearchConnectReceiveWithATransceiverAndDisconnect()
        {
            class_SerialCommunication serialCom = new class_SerialCommunication();
            serialCom.reset_ports();
            Assert.Equal("CAN2", serialCom.SerialAutoSearch(true));
            List<string[]> ports = serialCom.get_ports();
            int index = ports.FindIndex(p => p[0] == "/dev/ttyUSB0 (CAN2)");
            Assert.True(index < ports.Count - 1); // a port without a device follows
            Assert.Equal("1203", ports[index][1]);
            Assert.All(ports.Where((p, i) => i != index), p => Assert.EndsWith(" (Unknown device)", p[0]));

            Assert.Equal("CAN2", serialCom.connectPort(index));
            Assert.Equal(index, serialCom.get_selectedPort());
            Assert.Equal("TD-000417", serialCom.getSerialNumber());

            serialCom.setTransceiver(3);
            serialCom.controlCANMessageSend(true);
            string[] frames = receiveFor(serialCom, 600).Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.NotEmpty(frames);
            Assert.All(frames, frame => Assert.EndsWith("transceiver 3", frame));

            serialCom.controlCANMessageSend(false);
            // The first wait drains frames still under way; only the second, 400 ms window must
            // stay empty.
            receiveFor(serialCom, 300);
            Assert.Equal("", receiveFor(serialCom, 400));

            serialCom.closeSerialPort();
            Assert.Equal("closed", serialCom.isSerialOpen());
        }

        [Fact]
        public void NoOpenPortGivesNoSerialNumberVersionOrData()
        {
            class_SerialCommunication serialCom = new class_SerialCommunication();
            Assert.Equal("", serialCom.getSerialNumber());
            Assert.Equal(0, serialCom.getControllerCodeVersion());
            serialCom.resetBuffer();
            serialCom.readSerialData();
            Assert.Equal("", serialCom.getBuffer());
        }
    }
}
