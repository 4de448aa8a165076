/*
 * Identifies a device on a serial line from the text lines it sends during setup. Each line given
 * to Receive may fix the device type, by matching one of the supported device definitions, and may
 * yield the 15-digit IMEI used as identifier. Once both are known, the base class is told the
 * connection is ready, and DeviceDisconnected clears the type so the next device is detected anew.
 */
using WelvoVia.Centaur.SerialDeviceCommunication;
using Devices;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WelvoVia
{
	public class SerialDeviceSetup : SerialDeviceSetupBase
	{
		private Device _deviceType; // One specific instance of a device (not only the type!)
		private const string TraceConfigCommand = "TRACE=getcfg\r\n";
		readonly private Regex _isImei = new Regex(@"(IMEI=[0-9]{15})|(IMEI=<[0-9]{15}>)|(CIMEI=<[0-9]{15})>");

		// Attention: new devices have to be added here!
		readonly private List<Device> _supportedDevices = new List<Device>() { 
			Device.DeviceFactory(Device.DeviceType.PicotrackEndurance), // PS31
			Device.DeviceFactory(Device.DeviceType.EnduranceV3Velmefen), // PS31v6
			Device.DeviceFactory(Device.DeviceType.SbcAvl), // PS54v2
			Device.DeviceFactory(Device.DeviceType.Picotrac2), // PT41
			Device.DeviceFactory(Device.DeviceType.Picotrac3), // PT42
			Device.DeviceFactory(Device.DeviceType.Sbc3), // STD30
			Device.DeviceFactory(Device.DeviceType.Std35), // STD31
			Device.DeviceFactory(Device.DeviceType.Std32) // STD32
		};

		#region construction/destruction        

		public SerialDeviceSetup()
		{
			this._deviceType = null;
		}

		#endregion

		public override void DeviceDisconnected()
		{
			_deviceType = null;
			base.DeviceDisconnected();
		}

		public Device GetDeviceType()
		{
			return _deviceType;
		}

		#region private members

		private void SetDeviceType(Device deviceType)
		{
			this._deviceType = deviceType;
		}

		#endregion

		#region implemented abstract members of SerialDeviceSetupBase

		/// <summary>
		/// The type is fixed by the first line that matches and is not checked again until
		/// DeviceDisconnected.
		/// </summary>
		public override void  Receive(string initLine)
		{
			if (_deviceType == null) // if not specified yet
			{
				CheckDeviceType(initLine);
			}

			if (_isImei.IsMatch(initLine))
			{
				// Takes the first run of 15 digits anywhere in the line as the identifier.
				Match match = Regex.Match(initLine, "[0-9]{15}");
				DeviceIdentifierString = match.ToString();
			}

			if (GetDeviceType() != null && DeviceIdentifierString != string.Empty)
			{
				SetConnectionReady();
			}
		}

		private void CheckDeviceType(string initLine)
		{
			// List order decides which device wins when a line matches more than one.
			foreach (Device device in _supportedDevices)
			{
				if (device.ContainsCharastericString(initLine))
				{
					SetDeviceType(device);
					break;
				}
			}
		}

		public override string GetInitCommand()
		{
			// The same command is returned whatever device type has been detected.
			return TraceConfigCommand;
		}

		#endregion
	}
}
