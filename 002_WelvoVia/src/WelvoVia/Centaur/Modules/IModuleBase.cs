namespace WelvoVia.Centaur.Modules
{
	/// <summary>
	/// Interface for all logic layer modules.
	/// </summary>
	/// <remarks>
	/// * In general, <see cref="HarwareCommunicator"/>s are multi-instance objects: every
	/// * component connecting to a hardware communicator uses its own instance
	/// * in order to avoid the hassle of managing a single-instance object shared
	/// * between several components, or the danger of errors if a component connecting
	/// * to a hardware communicator is not cleaning up correctly afterwards, thus starving
	/// * resources that would be needed by other components.
	/// * Again, by providing multi-instance behavior, the <see cref="HardwareCommunicator"/>
	/// * developer does not need to think in all ways in which his/her communicator
	/// * might be used.
	/// * 
	/// * At the moment, <see cref="WelvoVia.Centaur.CommunicationGateway"/> is the only component connecting
	/// * to <see cref="HardwareCommunicator"/>s. Every other connects to the communication
	/// * gateway via the <see cref="ICommunicationGateway"/> interface. For a start and
	/// * simplicity reasons, the communication gateway has currently been designed to
	/// * be a singleton class. This decision however can be changed later on or even
	/// * today it should currently not be a problem to instantiate more than one
	/// * instance of the centaur module. They simply must not share the database handle.
	/// *</remarks>
	public interface IModuleBase
	{
		/// <summary>
		/// Check wether module is running (<see cref="ModuleBase.Start"/>, <see cref="ModuleBase.Stop"/>).
		/// </summary>
		bool IsStarted { get; }
		/// <summary>
		/// Activate module.
		/// </summary>
		void Start();
		/// <summary>
		/// Stop module.
		/// </summary>
		void Stop();
	}

}
