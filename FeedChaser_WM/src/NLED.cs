/*
 * Sequential-layout structs mirroring native LED count and LED settings records, so that their
 * fields marshal in declared order to unmanaged code.
 */
using System;
using System.Runtime.InteropServices;

namespace FeedChaser_WM
{
    [StructLayout(LayoutKind.Sequential)]
    struct NLED_COUNT_INFO
    {
        public UInt32 cLeds;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct NLED_SETTINGS_INFO
    {
        public UInt32 LedNum;
        public Int32 OffOnBlink;
        public Int32 TotalCycleTime;
        public Int32 OnTime;
        public Int32 OffTime;
        public Int32 MetaCycleOn;
        public Int32 MetaCycleOff;
    }
}
