// Stand-in for the CAN analyser device, which can't be had here: a console program (mcs, mono) that
// reads the commands of class_SerialCommunication line by line on standard input and answers each
// with one line on standard output. stubs/with-analyser puts it behind a pseudo-terminal.
using System;
using System.IO;
using System.Threading;

class Analyser
{
    static readonly TextWriter output = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true, NewLine = "\n" };
    static readonly object outputLock = new object();
    static Timer stream;
    static int frameCount;
    static int transceiver;
    static string speed = "";
    static string mode = "";

    static void answer(string line)
    {
        lock (outputLock) output.WriteLine(line);
    }

    static void stopStream()
    {
        if (stream != null) stream.Dispose();
        stream = null;
    }

    static void Main()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.StartsWith("CAN_AnalyserV1.0X"))
            {
                // CAN_AnalyserV1.0X<speed>X<channel>X<mode>X<ActCAN>X<options>
                string[] fields = line.Split('X');
                stopStream();
                speed = fields[1];
                mode = fields[3];
                answer("Analyser-Device-N2");
            }
            else if (line == "CAN_getVersion_") answer("1203");
            else if (line == "CAN_getSerNum_") answer("TD-000417");
            else if (line == "StaR_" && stream == null)
                stream = new Timer(_ => answer("Frame " + Interlocked.Increment(ref frameCount) + ": " + speed + " " + mode + ", transceiver " + Volatile.Read(ref transceiver)), null, 100, 100);
            else if (line == "StoR_") stopStream();
            else if (line.StartsWith("STR_")) int.TryParse(line.Substring(4), out transceiver);
            else if (line == "CAN_closeCON_")
            {
                stopStream();
                speed = mode = "";
            }
        }
    }
}
