/*
 * Event argument types that carry a modem status report, a modem driver error or a received device
 * message to subscribers; each is filled in its constructor and exposes its data for handlers to
 * read.
 */
using System;
using ComH.Interface;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.ComHandler
{
	/// <summary>
	/// derived <see cref="EventArgs"/> class for <see cref="ModemStatusChanged"/> event
	/// </summary>
	public class ModemStatusChangedEventArgs : EventArgs
	{
		public ModemStatusChangedEventArgs(ComHModemStatus status, string band, int signalPowerdBm)
		{
			this.ModemStatus = status;
			this.ModemBand = band;
			this.SignalPowerdBm = signalPowerdBm;
		}

		public ComHModemStatus ModemStatus { get; set; }

		public string ModemBand { get; set; }
		public int SignalPowerdBm { get; set; }
	}

	public class ModemDriverErrorEventArgs : EventArgs
	{
		public ModemError ModemError;

		public ModemDriverErrorEventArgs(ModemError error)
		{
			this.ModemError = error;
		}
	}

	public class NewMessageReceivedEventArgs : EventArgs
	{
		public DeviceMessage Message { get; set; }

		public NewMessageReceivedEventArgs(DeviceMessage element)
		{
			// Stores the result of element.Copy() rather than element itself, so a null element
			// throws NullReferenceException here.
			this.Message = element.Copy();
		}
	}
}
