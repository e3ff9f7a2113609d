// Stand-in for the station's PLC library (PLCBaseFunction), which is not available here.
// It holds only the member that DAL calls: MyBase.TraceWriteLine, which writes the line,
// time-stamped, to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace PLCBaseFunction
{
    public static class MyBase
    {
        public static void TraceWriteLine(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }
    }
}
