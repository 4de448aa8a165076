/*
 * Static front for the single SMSHandler: Initialise builds it and sets the running flag,
 * Deinitialise stops and drops it, and SendSMS forwards to it.
 */
using System;
using System.Diagnostics;

using ComH.Enums;
using ComH.Settings;

namespace ComH.SMSH
{
    /// <summary>
    /// Initializes the AT-Modem Driver , the SMS/GSM state server and provies
    ///    an uniform access to the framework.</summary>
    internal static class SMSHComIF
    {

        static SMSHandler smsH;

        static bool IsRunning;

        
        internal static GenError Initialise()
        {
            GenError state = GenError.FailedToInitialise;
            try
            {
                smsH = new SMSHandler(ref state);

                if (state == GenError.FailedToInitialise)
                {
                    Trace.WriteLine("failed to create instance - Modem not connected or COMPort occupied!", "SMSHComIF - Initialise");
                    return GenError.FailedToInitialise;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("failed to create instance: " + e.Message, "SMSHComIF - Initialise | Class: SMSHandler");

                // A constructor exception is wrapped in SMSHandlerException and thrown, so callers
                // must handle an exception as well as the FailedToInitialise return.
                throw new SMSHandlerException("Failed to init SMSHandler: " + e.Message, e);
            }

            IsRunning = true;
            return GenError.OK;
        }
        internal static void Deinitialise()
        {
            // Deinitialise does nothing when Initialise never succeeded or when it has already
            // run, since smsH is null then.
            if (smsH != null)
            {
                smsH.Stop();
                smsH = null;
                IsRunning = false;
            }
 
        }


        /// <summary>
        /// Indicator for running framework
        /// </summary>
        internal static bool Running
        {
            get { return IsRunning; }
        }
        internal static ErrSMSH SendSMS(string Dest,string msg)
        {
            // Before initialisation or after Deinitialise, sending reports Error instead of
            // failing.
            if (smsH == null)
                return ErrSMSH.Error;

            return smsH.SendSMSTo(Dest,msg);
        }



    }
}
