/*
 * Timestamps a message, writes it to the trace listeners and appends it to MileRo.log in the
 * application's base directory.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MileRo
{
    /// <summary>
    /// Журнал програми: файл MileRo.log поруч з програмою
    /// </summary>
    public static class CLogger
    {
        private static readonly object locker = new object();

        public static void WriteToLog(string message)
        {
            string strLine = String.Format("{0:yyyy.MM.dd HH:mm:ss} {1}", DateTime.Now, message);
            Trace.WriteLine(strLine);
            try
            {
                // The lock stops concurrent appends from interleaving; a failed file append is
                // only traced and does not reach the caller.
                lock (locker)
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MileRo.log"), strLine + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
