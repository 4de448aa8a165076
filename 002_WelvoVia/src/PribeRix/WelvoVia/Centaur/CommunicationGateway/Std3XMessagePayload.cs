/*
 * Wraps one ConfigurationSetBaseSTD32 in a settable property backed by a plain field with no
 * checks, so it may be null.
 */
using TrackingDevices.Velmefen.Configuration;

namespace PribeRix.WelvoVia.Centaur.CommunicationGateway
{
	public class Std3XMessagePayload
	{

		#region Fields
		private ConfigurationSetBaseSTD32 _configurations;
		#endregion //Fields



		#region Properties
		public ConfigurationSetBaseSTD32 Configurations
		{
			get
			{
				return _configurations;
			}

			set
			{
				_configurations = value;
			}
		}
		#endregion //Properties

	}
}
