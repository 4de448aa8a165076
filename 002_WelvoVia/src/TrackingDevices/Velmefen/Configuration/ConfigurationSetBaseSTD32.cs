/*
 * Holds STD32 configuration values keyed by Std3xCommandsId. The dictionary starts empty and the
 * setter may replace it wholesale; SupportedKeysSTD32 is null until assigned.
 */
using System.Collections.Generic;
using PribeRix.TrackingDevices.Velmefen.Configuration;

namespace TrackingDevices.Velmefen.Configuration
{
	public class ConfigurationSetBaseSTD32
	{

		#region Fields
		protected Dictionary<Std3xCommandsId, string> configsSTD32 = new Dictionary<Std3xCommandsId, string>();
		#endregion //Fields



		#region Properties
		public List<Std3xCommandsId> SupportedKeysSTD32 { get; set; }

		public Dictionary<Std3xCommandsId, string> ConfigsSTD32
		{
			get
			{
				return configsSTD32;
			}

			set
			{
				configsSTD32 = value;
			}
		}
		#endregion //Properties

	}
}
