namespace WelvoVia.Centaur.Common
{
    using WelvoVia.Centaur.DeviceProtocols;

    /// <summary>
    /// Abstract base class for all multi connection state classes.
    /// </summary>
    public abstract class MultiConnectionStatesBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiConnectionStatesBase"/> class.
        /// </summary>
        public MultiConnectionStatesBase()
            : base()
        {
        }

        /// <summary>
        /// Gets the <see cref="WelvoVia.Centaur.DeviceProtocols.ProtocolState"/> for the specified medium.
        /// </summary>
        /// <param name="medium">The medium.</param>
        /// <returns>the connection state of the used medium.</returns>
        public abstract ProtocolState GetState(TransportMedium medium);
    }
}
