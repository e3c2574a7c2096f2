/*
 * Keeps the program's settings as strings mirrored in the current user's registry key
 * Software\<programmname>. getRegKey fills the fields from that key. When the key is missing it
 * first writes defaults, and when the stored version differs it first stamps the current one; in
 * both cases it then reads again. Each public setter except Programmname writes its value back at
 * once, under an entry of the same name, through changeRegKey. Programmname must be set before any
 * other call because every key path is built from it, and getRegKey must run before any setter so
 * that the key exists.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace TelraDor
{
    public class class_RegistryCom
    {
        /// <summary>
        /// Version stamp of the entry layout; getRegKey loads values only when the stored
        /// RegVersion text equals it exactly.
        /// </summary>
        private static string RegVersion = "1.0.0.3";
        private static string programmname;
        private string ckB_AutoStart;
        /// <summary>
        /// Static, like programmname, val_cB_IDFormat and val_cB_DataFormat, so these settings are
        /// shared by all instances; the other fields belong to each instance and stay null until
        /// that instance's getRegKey runs.
        /// </summary>
        private static string projectFolder;
        private string val_Language;
        private string val_SendNotation;
        private string val_SendNotationActive;

        private string val_cB_CANSpeed_A;
        private string val_cB_CANSpeed_B;
        private string val_cB_CANMode_A;
        private string val_cB_CANMode_B;
        private string val_cB_CANSendMode_A;
        private string val_cB_CANSendMode_B;
        private static string val_cB_IDFormat;
        private static string val_cB_DataFormat;
        private string val_cB_FilterSelect;
        private string val_filterOnLog;
        private string val_filterOnDBC;

        private string val_ckB_toLogFile;

        /// <summary>
        /// Static and kept only in memory; it is the key name under Software, so it is never
        /// written to the registry.
        /// </summary>
        public static string Programmname
        {
            get { return programmname; }
            set { programmname = value; }
        }
        public string CkB_AutoStart
        {
            get { return ckB_AutoStart; }
            // Storing the field and then writing the entry keeps memory and registry in step; the
            // other setters follow the same pattern, each with its own entry name.
            set 
            {
                ckB_AutoStart = value;
                changeRegKey("ckB_AutoStart", value);
            }
        }
        /// <summary>
        /// Instance property over a static field, so a value set through any instance is seen by
        /// all of them; Val_cB_IDFormat and Val_cB_DataFormat work the same way.
        /// </summary>
        public string ProjectFolder
        {
            get { return projectFolder; }
            set
            {
                projectFolder = value;
                changeRegKey("projectFolder", value);
            }
        }
        public string Val_Language
        {
            get { return val_Language; }
            set
            {
                val_Language = value;
                changeRegKey("val_Language", value);
            }
        }
        public string Val_SendNotation
        {
            get { return val_SendNotation; }
            set
            {
                val_SendNotation = value;
                changeRegKey("val_SendNotation", value);
            }
        }
        public string Val_SendNotationActive
        {
            get { return val_SendNotationActive; }
            set
            {
                val_SendNotationActive = value;
                changeRegKey("val_SendNotationActive", value);
            }
        }


        public string Val_cB_CANSpeed_A
        {
            get { return val_cB_CANSpeed_A; }
            set
            {
                val_cB_CANSpeed_A = value;
                changeRegKey("val_cB_CANSpeed_A", value);
            }
        }
        public string Val_cB_CANSpeed_B
        {
            get { return val_cB_CANSpeed_B; }
            set
            {
                val_cB_CANSpeed_B = value;
                changeRegKey("val_cB_CANSpeed_B", value);
            }
        }
        public string Val_cB_CANMode_A
        {
            get { return val_cB_CANMode_A; }
            set
            {
                val_cB_CANMode_A = value;
                changeRegKey("val_cB_CANMode_A", value);
            }
        }
        public string Val_cB_CANMode_B
        {
            get { return val_cB_CANMode_B; }
            set
            {
                val_cB_CANMode_B = value;
                changeRegKey("val_cB_CANMode_B", value);
            }
        }
        public string Val_cB_CANSendMode_A
        {
            get { return val_cB_CANSendMode_A; }
            set
            {
                val_cB_CANSendMode_A = value;
                changeRegKey("val_cB_CANSendMode_A", value);
            }
        }
        public string Val_cB_CANSendMode_B
        {
            get { return val_cB_CANSendMode_B; }
            set
            {
                val_cB_CANSendMode_B = value;
                changeRegKey("val_cB_CANSendMode_B", value);
            }
        }
        public string Val_cB_IDFormat
        {
            get { return val_cB_IDFormat; }
            set
            {
                val_cB_IDFormat = value;
                changeRegKey("val_cB_IDFormat", value);
            }
        }
        public string Val_cB_DataFormat
        {
            get { return val_cB_DataFormat; }
            set
            {
                val_cB_DataFormat = value;
                changeRegKey("val_cB_DataFormat", value);
            }
        }

        public string Val_cB_FilterSelect
        {
            get { return val_cB_FilterSelect; }
            set
            {
                val_cB_FilterSelect = value;
                changeRegKey("val_cB_FilterSelect", value);
            }
        }
        public string Val_filterOnLog
        {
            get { return val_filterOnLog; }
            set
            {
                val_filterOnLog = value;
                changeRegKey("val_filterOnLog", value);
            }
        }
        public string Val_filterOnDBC
        {
            get { return val_filterOnDBC; }
            set
            {
                val_filterOnDBC = value;
                changeRegKey("val_filterOnDBC", value);
            }
        }
        public string Val_ckB_toLogFile
        {
            get {  return val_ckB_toLogFile; }
            set
            {
                val_ckB_toLogFile = value;
                changeRegKey("val_ckB_toLogFile", value);
            }
        }

        /// <summary>
        /// On a missing key or a version mismatch it writes the key first and calls itself once
        /// more; that second call finds a matching version and loads.
        /// </summary>
        public void getRegKey()
        {
            // OpenSubKey without the writable flag gives a read-only handle, or null when the key
            // does not exist.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + programmname))
            {
                if (key != null) 
                {
                    // Convert.ToString of a missing value gives "", so a key without a RegVersion
                    // entry counts as a mismatch.
                    if (RegVersion == Convert.ToString(key.GetValue("RegVersion"))) 
                    {
                        // Goes through the property rather than the field, so the value read is
                        // also written straight back to the registry; the other lines set fields
                        // only.
                        CkB_AutoStart = Convert.ToString(key.GetValue("ckB_AutoStart"));
                        // Convert.ToString turns an absent entry into "", so a setting the stored
                        // key lacks loads as an empty string, not null.
                        val_Language = Convert.ToString(key.GetValue("val_Language"));
                        val_SendNotation = Convert.ToString(key.GetValue("val_SendNotation"));
                        val_SendNotationActive = Convert.ToString(key.GetValue("val_SendNotationActive"));

                        val_cB_CANSpeed_A = Convert.ToString(key.GetValue("val_cB_CANSpeed_A"));
                        val_cB_CANSpeed_B = Convert.ToString(key.GetValue("val_cB_CANSpeed_B"));
                        val_cB_CANMode_A = Convert.ToString(key.GetValue("val_cB_CANMode_A"));
                        val_cB_CANMode_B = Convert.ToString(key.GetValue("val_cB_CANMode_B"));
                        val_cB_CANSendMode_A = Convert.ToString(key.GetValue("val_cB_CANSendMode_A"));
                        val_cB_CANSendMode_B = Convert.ToString(key.GetValue("val_cB_CANSendMode_B"));
                        val_cB_IDFormat = Convert.ToString(key.GetValue("val_cB_IDFormat"));
                        val_cB_DataFormat = Convert.ToString(key.GetValue("val_cB_DataFormat"));
                        val_cB_FilterSelect = Convert.ToString(key.GetValue("val_cB_FilterSelect"));
                        val_ckB_toLogFile = Convert.ToString(key.GetValue("val_ckB_toLogFile"));

                        projectFolder = Convert.ToString(key.GetValue("projectFolder"));

                        val_filterOnLog = Convert.ToString(key.GetValue("val_filterOnLog"));
                        val_filterOnDBC = Convert.ToString(key.GetValue("val_filterOnDBC"));
                    }
                    else 
                    {
                        createAppRegKey();
                        getRegKey();
                    }
                }
                else
                {
                    // First run: the key is created with defaults, and the recursive call loads
                    // them.
                    createFirstRegKey();
                    getRegKey();
                }
            }
        }

        /// <summary>
        /// CreateSubKey opens the key if it already exists; the version stamp and a default for
        /// every setting getRegKey reads are written.
        /// </summary>
        private void createFirstRegKey()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + programmname))
            {
                // Path.Combine with a single argument returns it unchanged, so the folder name is
                // joined to the Documents path by plain concatenation with a backslash.
                string standardProjectPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)) + @"\SLSS CANAnalyser Projektordner";
                key.SetValue("RegVersion", RegVersion);
                key.SetValue("ckB_AutoStart", "false");
                key.SetValue("val_Language", "undefined");
                key.SetValue("val_SendNotation", "dezimal");
                key.SetValue("val_SendNotationActive", "false");
                key.SetValue("val_cB_CANSpeed_A", "500");
                key.SetValue("val_cB_CANSpeed_B", "500");
                key.SetValue("val_cB_CANMode_A", "normal");
                key.SetValue("val_cB_CANMode_B", "normal");
                key.SetValue("val_cB_CANSendMode_A", "aktiv");
                key.SetValue("val_cB_CANSendMode_B", "aktiv");
                key.SetValue("val_cB_IDFormat", "dezimal");
                key.SetValue("val_cB_DataFormat", "dezimal");
                key.SetValue("val_cB_FilterSelect", "ID");
                key.SetValue("val_ckB_toLogFile", "false");
                key.SetValue("projectFolder", standardProjectPath);
                key.SetValue("val_filterOnLog", "false");
                key.SetValue("val_filterOnDBC", "false");
            }
        }
        /// <summary>
        /// Rewrites only RegVersion in the existing key, leaving every other entry as it is.
        /// </summary>
        private void createAppRegKey()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + programmname))
            {
                key.SetValue("RegVersion", RegVersion);
            }
        }

        /// <summary>
        /// Opens the key writable on each call, so every setter costs one registry open and write;
        /// the key must already exist.
        /// </summary>
        private void changeRegKey(string entry, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + programmname, true))
            {
                key.SetValue(entry, value);
            }
        }
    }
}
