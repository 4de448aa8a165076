// The device type of a CommunicationDevice (and of DeviceProtocol.IsSupported) is the device
// model type of 006_DevicesDeviceImplementation; the Centaur files name it DeviceType.
global using DeviceType = global::Devices.Device.DeviceType;
