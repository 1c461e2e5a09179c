/*
 * Reads the device owner's name from the registry into ConfigManager.Ownername, starts the
 * FeedChaser form, and wraps the Windows CE notification LED functions from coredll.dll.
 */
using System;
using System.Windows.Forms;
using FeedChaser_core;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace FeedChaser_WM {
    static class Program {
        [MTAThread]
        static void Main() {
            ConfigManager.Ownername = ""; // Set Information
            try {
                // Any exception while opening or reading this value leaves Ownername empty through
                // the catch below.
                byte[] tmpbData = (byte[])InTheHand.Win32.Registry.CurrentUser.OpenSubKey("ControlPanel\\Owner").GetValue("Owner");
                if (tmpbData != null) {
                    bool reading = true;
                    string tmpOwner = "";
                    int i = 0;
                    bool wait = false;
                    // Appends each non-zero byte as a character, skips a lone zero byte, and stops
                    // at two zeros in a row or after index 72, e.g. bytes 65,0,66,0,0 give "AB".
                    while (reading && (i <= 72)) {
                        //if I have the terminating line then quit
                        if ((tmpbData[i] == 0) && wait) reading = false;
                        else {
                            if (tmpbData[i] == 0) wait = true;
                            else {
                                wait = false;
                                tmpOwner += (char)tmpbData[i];
                            }
                        }
                        i++;
                    }
                    ConfigManager.Ownername = tmpOwner.Trim();
                }
            } catch (Exception) {
                ConfigManager.Ownername = "";
            }
            Application.Run(new FeedChaser());
        }
    }
    public class LED {

        [DllImport("coredll.dll")]
        static extern bool NLedGetDeviceInfo(short nID, ref NLED_COUNT_INFO pOutput);

        [DllImport("coredll.dll")]
        static extern bool NLedSetDevice(short nID, ref NLED_SETTINGS_INFO pOutput);

        /// <summary>
        /// Returns the LED count that NLedGetDeviceInfo writes into an NLED_COUNT_INFO structure.
        /// </summary>
        public static UInt32 Count {
            get {
                NLED_COUNT_INFO count = new NLED_COUNT_INFO();
                NLedGetDeviceInfo(0, ref count);
                return count.cLeds;
            }
        }

        //notice how it takes an unsigned 32-bit integer to define the LED number
        public static void SetLedStatus(System.UInt32 wLed, short wStatus) {
            // wLed picks the LED and wStatus is stored as its OffOnBlink state before the
            // structure goes to NLedSetDevice.
            NLED_SETTINGS_INFO settingsInfo = new NLED_SETTINGS_INFO();
            settingsInfo.LedNum = wLed;
            settingsInfo.OffOnBlink = wStatus;
            NLedSetDevice(2, ref settingsInfo);
        }
    }
}
