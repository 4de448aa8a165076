using System;
using System.Diagnostics;
using System.IO;

namespace AT_ModemDriver
{
    /// <summary>
    /// Klasse zum Loggen
    /// </summary>
    static class LogTracer
    {
        /// <summary>
        /// The listener and fs fields are never assigned or read in this class, so trace output
        /// goes only to whatever listeners are registered on Trace.
        /// </summary>
        static TextWriterTraceListener listener;
        static FileStream fs;
        /// <summary>
        /// Starts as false, so nothing is written until Initialise(true) has been called.
        /// </summary>
        static bool b_logging = false; //diverse Informationen mitloggen

        /// <summary>
        /// Initialisierung. Festlegen, ob Logging aktiviert oder nicht
        /// </summary>
        /// <param name="logging">true= Logging aktiv. false = Logging inaktiv</param>
        internal static void Initialise(bool logging)
        {
            // There is no lock here; a thread that is already logging may see the old value until
            // the write becomes visible to it.
            b_logging = logging;
        }

        /// <summary>
        /// Schneiden eines Fehlers.
        /// </summary>
        /// <param name="ErrMsg"></param>
        /// <param name="ErrSource"></param>
        internal static void RecError(string ErrMsg, string ErrSource)
        {
            // Locking on the Type object serialises every LogTracer call in the process, so lines
            // written from several threads never interleave.
            lock (typeof(LogTracer))
            {
                WriteTrace("Error", ErrMsg, ErrSource);
            }
        }

        /// <summary>
        /// Schneiden eines Fehlers.
        /// </summary>
        /// <param name="ErrMsg"></param>
        /// <param name="ErrSource"></param>
        /// <param name="item"></param>
        internal static void RecError(string ErrMsg, string ErrSource, object item)
        {
            // Uses the same lock as the other Rec methods, so error and event lines come out whole
            // and one after another.
            lock (typeof(LogTracer))
            {
                WriteTrace("Error", ErrMsg, ErrSource,item);
            }
        }

        /// <summary>
        /// Schneiden eines Ereignisses, falls geloggt wirda.
        /// </summary>
        /// <param name="EventMsg"></param>
        /// <param name="EvSource"></param>
        internal static void RecEvent(string EventMsg, string EvSource)
        {
            // Events are written only while logging is on; when it is off, the lock is still taken
            // but nothing is written.
            lock (typeof(LogTracer))
            {
                WriteTrace("Event", EventMsg, EvSource);
            }
        }

        /// <summary>
        /// Schneiden eines Ereignisses, falls geloggt wirda.
        /// </summary>
        /// <param name="EventMsg"></param>
        /// <param name="EvSource"></param>
        /// <param name="item"></param>
        internal static void RecEvent(string EventMsg, string EvSource, object item)
        {
            lock (typeof(LogTracer))
            {
                WriteTrace("Event", EventMsg, EvSource, item);
            }
        }

        /// <summary>
        /// Schneiden einer Info.
        /// </summary>
        /// <param name="item"></param>
        internal static void RecInfo(object item)
        {
            // Info lines always carry the fixed indicator "Modem" and have no source column.
            lock (typeof(LogTracer))
            {
                WriteInfoTrace("Modem", item);
            }
        }

        /// <summary>
        /// nachricht mit Datum und Zeit sowie dem Zusatz mitloggen.
        /// </summary>
        /// <param name="Indicator"></param>
        /// <param name="Msg"></param>
        /// <param name="Source"></param>
        private static void WriteTrace(string Indicator, string Msg, string Source)
        {
            // Any exception from a trace listener is swallowed, so a logging failure can never
            // reach the modem control path.
            try
            {
                // DateTime.Now is read twice, so the milliseconds can come from a later instant
                // than the seconds part, for example when a second boundary falls between the two
                // reads.
                if (b_logging)
                    Trace.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond + "\t" +
                        Indicator + "\t" + Msg + "\t| " + Source);
            }
            catch { }
        }

        /// <summary>
        /// nachricht mit Datum und Zeit sowie dem Zusatz mitloggen.
        /// </summary>
        /// <param name="Indicator"></param>
        /// <param name="Msg"></param>
        /// <param name="Source"></param>
        /// <param name="item"></param>
        private static void WriteTrace(string Indicator, string Msg, string Source, object item)
        {
            try
            {
                // The item is formatted by string concatenation, so a null item leaves an empty
                // column and no exception is thrown.
                if (b_logging)
                    Trace.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond + "\t" +
                        Indicator + "\t" + Msg + "\t" + item + "\t| " + Source);
            }
            catch { }
        }

        /// <summary>
        /// nachricht mit Datum und Zeit sowie dem Zusatz mitloggen.
        /// </summary>
        /// <param name="indicator"></param>
        /// <param name="item"></param>
        private static void WriteInfoTrace(string indicator, object item)
        {
            try
            {
                if (b_logging)
                    Trace.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond + "\t" +
                        indicator + "\t" + item);
            }
            catch { }
        }
    }
}
