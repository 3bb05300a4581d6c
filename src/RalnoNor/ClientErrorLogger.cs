/*
 * Appends error text to a log file and puts an unpadded hour:minute:second stamp before each
 * call's output. Exceptions while opening or writing are caught and dropped, so a failed attempt
 * returns quietly.
 */
using System.IO;
using System.Collections;

namespace RalnoNor
{
    public sealed class ClientErrorLogger
    {
        public ClientErrorLogger() { }

        /// <summary>
        /// A relative name, resolved against the process's current directory.
        /// </summary>
        private static string mLogFile = "socket_error.log";

        public static void PrintLog(ArrayList entry)
        {
            StreamWriter sw = null;

            try
            {
                // Append mode keeps the earlier entries.
                sw = new StreamWriter(mLogFile, true);
                // The fields are not zero-padded: 9:05:07 prints as [9:5:7].
                sw.Write("[" + System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute + ":" + System.DateTime.Now.Second + "] ");

                // The stamp precedes only the first entry; with an empty list the stamp gets no
                // line break, so the next logged text continues on that line.
                foreach (object s in entry)
                {
                    sw.WriteLine(s);
                }

                sw.Flush();
                sw.Close();
            }
            catch (System.Exception)
            {
                if (sw != null)
                    sw.Close();
                return;
            }
        }

        public static void PrintLog(string entry)
        {
            StreamWriter sw = null;

            try
            {
                sw = new StreamWriter(mLogFile, true);
                sw.Write("[" + System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute + ":" + System.DateTime.Now.Second + "] ");
                sw.WriteLine(entry);
                sw.Flush();
                sw.Close();
            }
            catch (System.Exception)
            {
                if (sw != null)
                    sw.Close();
                return;
            }
        }
    }
}
