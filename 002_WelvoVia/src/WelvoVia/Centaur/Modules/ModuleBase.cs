namespace WelvoVia.Centaur.Modules
{
	/**
	 * Base class for all modules. Start/Stop methods guarantee proper of the module.
	 * Derived modules overwrite the StartModule/StopModule methods to implement functionality.
	 **/
	public abstract class ModuleBase : IModuleBase
	{
		private bool isStarted;

		public bool IsStarted
		{
			get { return this.isStarted; }
		}

		//constructor
		public ModuleBase()
		{
			this.isStarted = false;
		}

		/// <summary>
		/// Repeated Start or Stop calls do nothing. The flag changes only after StartModule or
		/// StopModule returns, so if one throws the state stays as it was and a later call retries.
		/// </summary>
		public void Start()
		{
			if (this.isStarted)
				return;

			this.StartModule();
			this.isStarted = true;
		}

		/// <summary>
		/// Not synchronized; concurrent Start and Stop calls can both pass the flag check.
		/// </summary>
		public void Stop()
		{
			if (!this.isStarted)
				return;

			this.StopModule();
			this.isStarted = false;
		}

		//to be implemented by derived Centaur modules
		protected abstract void StartModule();
		protected abstract void StopModule();
	}

}
