/*
 * Keeps a shared, in-memory log of timestamped messages: AddMessage appends under a lock, and
 * GetMessage returns everything as one string. The list is created on the first write. Each entry
 * gets the local time and a trailing CRLF, so joining the entries back to back gives one message
 * per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CentralSAT.Objetos
{
    public class ObLogExecucao
    {
        public static List<string> log;

        // The worker threads add messages while the main window's timer reads them.
        private static readonly object trava = new object();

        public static void AddMessage(string msg)
        {
            lock (trava)
            {
                if (log == null)
                {
                    log = new List<string>();
                }
                msg = DateTime.Now.ToLongTimeString() + "> " + msg + "\r\n";
                log.Add(msg);

                if (log.Count >= 2000)
                {
                    // When the list reaches 2000 entries, the oldest 1999 are removed, so only the
                    // newest message is kept.
                    log.RemoveRange(0, 1999);
                }
            }
        }

        public static string GetMessage()
        {
            if (log != null)
            {
                string[] _log;
                lock (trava)
                {
                    // The copy is taken under the lock, so the concatenation below runs without
                    // blocking writers.
                    _log = log.ToArray();
                }
                if (log != null)
                {
                    string msg = "";
                    foreach (string t in _log)
                    {
                        msg += t;
                    }
                    return msg;
                }
                else
                {
                    return "";
                }                

            }
            return "";
        }
    }
}
