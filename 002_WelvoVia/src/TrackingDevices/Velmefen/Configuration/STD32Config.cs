/*
 * Copies a command-value dictionary pair by pair into a new ConfigurationSetBaseSTD32, so later
 * changes to the source dictionary do not reach the set, and wraps a set in a payload.
 */
using System.Collections.Generic;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;
using PribeRix.TrackingDevices.Velmefen.Configuration;

namespace TrackingDevices.Velmefen.Configuration
{
	public static class STD32Config
	{

		public static ConfigurationSetBaseSTD32 CreateConfigSubset(Dictionary<Std3xCommandsId, string> unprocessedConfigsSTD32)
		{
			var std32Config = new ConfigurationSetBaseSTD32();

			// Add cannot meet a duplicate here, since source keys are unique and the target starts
			// empty.
			foreach (var pair in unprocessedConfigsSTD32)
				std32Config.ConfigsSTD32.Add(pair.Key, pair.Value);

			return std32Config;
		}

		public static Std3XMessagePayload MakePayload(ConfigurationSetBaseSTD32 bufBestCfgSet)
		{
			return new Std3XMessagePayload { Configurations = bufBestCfgSet };
		}
	}
}
