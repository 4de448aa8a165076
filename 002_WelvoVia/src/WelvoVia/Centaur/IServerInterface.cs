namespace WelvoVia.Centaur
{
    using WelvoVia.Centaur.DeviceManagement;

    /// <summary>
    /// The parts of the server that InterfaceFactory hands out.
    /// </summary>
    public interface IServerInterface
    {
        /// <summary>
        /// Gets the request processor that answers all client requests.
        /// </summary>
        IUIRequestHandler RequestProcessor { get; }

        /// <summary>
        /// Gets the device manager of the server.
        /// </summary>
        DeviceManager DevManager { get; }
    }
}
