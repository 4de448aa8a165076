namespace WelvoVia.Centaur
{
    using System;
    using WelvoVia.Centaur.DeviceManagement;
    using WelvoVia.Centaur.DeviceProtocols;
    using WelvoVia.Centaur.ModuleRequests;
    using WelvoVia.TCPServer;

    /// <summary>
    /// Class for interface management of the server.
    /// </summary>
    public class InterfaceFactory
    {
        /// <summary>
        /// Reference to the own server instance.
        /// </summary>
        private static IServerInterface serverInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceFactory"/> class.
        /// </summary>
        /// <param name="server">Reference to the own server instance.</param>
        public InterfaceFactory(IServerInterface server)
        {
            // The server reference is static, so each new factory replaces it for every later call
            // of the static getters, and those getters rely on this constructor having run at
            // least once.
            serverInstance = server;
        }

        /// <summary>
        /// Gets the user interface.
        /// </summary>
        /// <param name="requester">The requester.</param>
        /// <returns>
        /// The user interface object for the requesting object.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// The requested interface is not supported for the requesting object!;requester
        /// </exception>
        public static IUIRequestHandler GetUserInterface(object requester)
        {
            IUIRequestHandler retVal;

            // Only the direct base type is compared, so a class that derives from
            // TCPClientHandlerBase through an intermediate class is rejected, as is
            // TCPClientHandlerBase itself.
            if (requester.GetType().BaseType == typeof(TCPClientHandlerBase))
            {
                // Each call returns a new wrapper around the server's request processor, so all
                // handlers share the same processor.
                retVal = new UIRequestHandler(serverInstance.RequestProcessor);
            }
            else
            {
                throw new ArgumentException("The type of the requesting class is not supported: " + requester.GetType().BaseType.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Gets the device communication helper interface.
        /// </summary>
        /// <param name="requester">The requester.</param>
        /// <returns>
        /// Object that holds the reference to the concrete device communication helper class.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// The requested interface is not supported for the requesting object!;requester
        /// </exception>
        public static DeviceComHelper GetDeviceComHlpInterface(object requester)
        {
            DeviceComHelper retVal;

            // Both the exact type and the direct base type are accepted for each of the two
            // classes; a deeper subclass is still rejected.
            if (requester.GetType().BaseType == typeof(CommunicationManagement.CommunicationManager) || requester.GetType() == typeof(CommunicationManagement.CommunicationManager) ||
                requester.GetType().BaseType == typeof(ProtocolHandler) || requester.GetType() == typeof(ProtocolHandler))
            {
                // Each call gets a new helper bound to the device manager of the server held at
                // the time of the call.
                retVal = new DeviceComHelper(serverInstance.DevManager);
            }
            else
            {
                throw new ArgumentException("The type of the requesting class is not supported: " + requester.GetType().BaseType.ToString());
            }

            return retVal;
        }
    }
}
