/*
 * Starts and stops the ComH subsystems in a fixed order through their static interfaces.
 * StartService brings up notification, then sockets, then message lists. If any of those three
 * reports FailedToInitialise, it shuts everything down. The SMS modem is optional, and its failure
 * is only traced. ShutdownService stops the modem first, then the message lists, then the socket
 * listener.
 */
using System.Threading;
using System.Diagnostics;

using ComH.MsgListH;
using ComH.NotificationH;
using ComH.Settings;
using ComH.SocketH;
using ComH.Enums;
using ComH.Interface;
using ComH.SMSH;

namespace ComH
{
    internal class Main
    {
        Thread ComHThread;


        internal void InitService()
        {   
            StartService();
        }


        //methode verpackt, sodass sie von externem Thread gestartet werden kann
        private void StartService()
        {
            bool Error = false;


            if(NotifyHComIF.Initialise() ==  GenError.FailedToInitialise)
                Error = true;

            // The 150 passed as the second argument is a fixed value, while the client and thread
            // limits come from settings.
            if (SocketHComIF.Initialise(SettingsComIF.Instance.MaxClientsAllowed, 150, SettingsComIF.Instance.MaxClientThreads) == GenError.FailedToInitialise)
                Error = true;

            if (MsgLHandlerComIF.Initialise() == GenError.FailedToInitialise)
                Error = true;

            if (SettingsComIF.Instance.UseModem)
            {
                if (SMSHComIF.Initialise() == GenError.FailedToInitialise)
                    Trace.WriteLine("AT Modem not found: SMS cannot be used","Initialise Main");
            }

            if (Error)
                ShutdownService();
            else
                Trace.WriteLine("ComH started");
        }


        public void ShutdownService()
        {
            if (SettingsComIF.Instance.UseModem)
                SMSHComIF.Deinitialise();


            MsgLHandlerComIF.DeInitialise();
            SocketHComIF.Deinitialise();

            Trace.WriteLine("ComH terminated");
        }
 
    }
}
