/*
 * Sends trace text to a separate window. ZisTraceListener forwards what System.Diagnostics tracing
 * writes to ZisTracer, whose overloads turn objects, format strings and time spans into strings
 * and hand each to one shared ZisTrace. ZisTrace looks up the receiving window by class name for
 * every message. When that window exists, it passes the text to it as a global atom inside a
 * window message; otherwise the text is dropped.
 */
namespace Zenlelio.Micro.Utilities
{
    using System.Text;

    /// <summary>
    /// Write(string) and WriteLine(string) are the members TraceListener requires. The object
    /// overload skips null because ZisTracer.Write(object) calls ToString on its argument.
    /// </summary>
    public class ZisTraceListener : System.Diagnostics.TraceListener
    {
        public override void Write(string message)
        {
            ZisTracer.Write(message);
        }

        public override void Write(object o)
        {
            if (o != null)
            {
                ZisTracer.Write(o);
            }
        }

        public override void WriteLine(string message)
        {
            ZisTracer.WriteLine(message);
        }
    }

    public static class ZisTracer
    {
        /// <summary>
        /// One shared sender is used by every ZisTracer method.
        /// </summary>
        private static ZisTrace writer = new ZisTrace();

        #region Write
        public static void Write(string message)
        {
            writer.SendTrace(message);
        }

        public static void Write(object o)
        {
            ZisTracer.Write(o.ToString());
        }
        #endregion

        #region WriteLine
        /// <summary>
        /// Lines end with a single '\n', not Environment.NewLine.
        /// </summary>
        public static void WriteLine(string message)
        {
            Write(message + "\n");
        }

        public static void WriteLine(object o)
        {
            ZisTracer.WriteLine(o.ToString());
        }
        #endregion

        #region Write Format
        public static void Write(string format, params object[] args)
        {
            var builder = new StringBuilder();
            builder.AppendFormat(format, args);
            // The StringBuilder goes through the object overload, which writes its ToString
            // result. AppendFormat throws if the format refers to more arguments than were given.
            ZisTracer.Write(builder);
        }

        public static void WriteLine(string format, params object[] args)
        {
            var builder = new StringBuilder();
            builder.AppendFormat(format, args);
            builder.Append("\n");
            ZisTracer.Write(builder);
        }
        #endregion

        #region Time Intervals
        /// <summary>
        /// Picks the unit from the size of seconds and puts message and a space in front when
        /// message is not empty. For example, 2.5 gives '2.50 s' with the current culture's
        /// separators, 0.0123 gives '12.3 ms' and 0.000045 gives '45 µs'. Exactly 1 is not above 1,
        /// so it gives '1000.0 ms'. Zero and negative values fall through to nanoseconds, so 0
        /// gives '0 ns'.
        /// </summary>
        public static string FormatTimeInterval(string message, double seconds)
        {
            double timeValue = seconds;
            StringBuilder builder = new StringBuilder();

            string s = message;
            if (s != null && s.Length > 0)
            {
                s += " ";
            }

            if (timeValue > 1)
            {
                builder.AppendFormat("{0}{1:N} s", s, timeValue);
            }
            else
            {
                if (timeValue > 0.001)
                {
                    builder.AppendFormat("{0}{1:F1} ms", s, timeValue * 1000);
                }
                else
                {
                    if (timeValue > 0.000001)
                    {
                        builder.AppendFormat("{0}{1:F0} µs", s, timeValue * 1000000);
                    }
                    else
                    {
                        builder.AppendFormat("{0}{1:F0} ns", s, timeValue * 1000000000);
                    }
                }
            }

            return builder.ToString();
        }

        public static void WriteTimeInterval(string message, double seconds)
        {
            ZisTracer.Write(ZisTracer.FormatTimeInterval(message, seconds));
        }

        public static void WriteLineTimeInterval(string message, double seconds)
        {
            ZisTracer.WriteLine(ZisTracer.FormatTimeInterval(message, seconds));
        }
        #endregion
    }

    /// <summary>
    /// SendTrace.
    /// </summary>
    internal class ZisTrace
    {
        #region User32.dll functions
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(int _WindowHandler, int _WM_USER, int _data, int _id);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string _ClassName, string _WindowName);
        #endregion

        #region Kernel32.dll functions
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GlobalAddAtomA")]
        private static extern int GlobalAddAtomA(string lpString);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GlobalDeleteAtom")]
        private static extern int GlobalDeleteAtom(int atom);
        #endregion

        private const int WM_USER = 0x0400;

        public void SendTrace(string message)
        {
            // better do not cache DbWinWindowHandle
            int DbWinWindowHandle = FindWindow("CwDbWin", null);
            if (DbWinWindowHandle != 0)
                //Allocate a global atom  for the string
            {
                // The atom carries the text to the receiving window, and the message passes only
                // the atom's number.
                int atom = GlobalAddAtomA(message);
                // If the atom exist, post the message
                if (atom != 0)
                {
                    SendMessage(DbWinWindowHandle, 2036, atom, 0);
                    // SendMessage returns only after the receiving window has handled the message,
                    // so the atom can be deleted right after it.
                    GlobalDeleteAtom(atom);
                }
            }
        }
    }
}
