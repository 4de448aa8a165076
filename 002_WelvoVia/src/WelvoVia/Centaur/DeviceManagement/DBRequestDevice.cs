using System;
using System.Collections.Generic;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.DeviceManagement
{
    /// <summary>
    /// Represents a request that manage devices in centaur database.
    /// </summary>
    public class DBRequestDevice : ClientRequestBase
    {
        /// <summary>
        /// The action.
        /// If <see cref="DeviceAction.Add"/> the device with <see cref="UpdatedDeviceData"/> should be added to DB.
        /// If the devices specified by <see cref="RequestedDeviceIDs"/> should be modified (updated). By default data contained in <see cref="UpdatedDeviceData"/> will be used.
        /// If the devices specified by <see cref="RequestedDeviceIDs"/> or all device if <see cref="RequestAll"/> is true should be returned.
        /// If the devices with the ids as specified by <see cref="RequestedDeviceIDs"/> should be deleted from DB.
        /// The default value is <see cref="DeviceAction.Get"/>
        /// </summary>
        private DeviceAction action;

        /// <summary>
        /// Gets or sets a value indicating whether all devices should be requested.
        /// True - request all devices and ignore <see cref="RequestedDeviceIDs"/> parameter.
        /// </summary>
        public bool RequestAll { get; set; }

        /// <summary>
        /// Declares which devices should be updated using <see cref="UpdatedDeviceData"/> or requested since the <see cref="action"/> is set accordingly.
        /// </summary>
        public List<uint> RequestedDeviceIDs { get; set; }

        /// <summary>
        /// A device holding modified, new or other data used for the respective actions (e.g add) in database.
        /// </summary>
        public CommunicationDevice UpdatedDeviceData { get; set; }

        /// <summary>
        /// The response of this query containing a list with a single or multiple <see cref="CommunicationDevice"/>s.
        /// </summary>
        public List<CommunicationDevice> Response { get; set; }

        /// <summary>
        /// Gets a value indicating whether the action has modified any data in database.
        /// E.g. the according device has not been added, updated or removed since wrong argument parameter or insufficient data.
        /// </summary>
        public bool DataModified { get; set; }

        /// <summary>
        /// Gets or sets the action declaring what this request should do.
        /// If <see cref="DeviceAction.Add"/> the device with <see cref="UpdatedDeviceData"/> should be added to DB.
        /// If the devices specified by <see cref="RequestedDeviceIDs"/> should be modified (updated). By default data contained in <see cref="UpdatedDeviceData"/> will be used.
        /// If the devices specified by <see cref="RequestedDeviceIDs"/> or all device if <see cref="RequestAll"/> is true should be returned.
        /// If the devices with the ids as specified by <see cref="RequestedDeviceIDs"/> should be deleted from DB.
        /// The default value is <see cref="DeviceAction.Get"/>
        /// </summary>
        public DeviceAction Action
        {
            get
            {
                return this.action;
            }

            set
            {
                // Every assignment of Action also fixes the request type, so the constructor needs
                // no separate setup for it.
                this.type = ClientRequestType.DeviceDBRequest;

                // The response event follows the action: Add maps to AddDevice, Get to
                // DeviceReqResponse, Modify to UpdateDevice, Remove to DeleteDevice; any other
                // value yields NoResponse.
                switch (value)
                {
                    case DeviceAction.Add:
                        this.responseType = EventType.AddDevice;
                        break;
                    case DeviceAction.Get:
                        this.responseType = EventType.DeviceReqResponse;
                        break;
                    case DeviceAction.Modify:
                        this.responseType = EventType.UpdateDevice;
                        break;
                    case DeviceAction.Remove:
                        this.responseType = EventType.DeleteDevice;
                        break;
                    default:
                        this.responseType = EventType.NoResponse;
                        break;
                }

                this.action = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBRequestDevice"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public DBRequestDevice(DeviceAction action)
        {
            // This default is overwritten at once by the Action setter below, which picks the
            // event matching the given action.
            this.responseType = EventType.DeviceReqResponse;
            this.Action = action;
        }

        /// <summary>
        /// Checks that all parameters are set accoring to its dependences.
        /// </summary>
        /// <exception cref="InvalidRequestException">If at least one invalid or no parameter is set.</exception>
        public override void Validate()
        {
            if (this.Action == DeviceAction.Add)
            {
                // Add
                if (this.UpdatedDeviceData == null || this.UpdatedDeviceData.MsgIdentifier == null || this.UpdatedDeviceData.MsgIdentifier == string.Empty)
                {
                    // The error response type is set before throwing so the client is answered
                    // with an error event rather than the action's normal event.
                    this.SetErrorResponseType();
                    throw new InvalidRequestException(RequestErrorType.InvalidParameters, "No Messageidentifier was set. This is mandatory for adding a new device!");
                }
            }

            if (this.Action == DeviceAction.Modify)
            {
                // Update
                if (this.RequestedDeviceIDs == null || this.RequestedDeviceIDs.Count == 0)
                {
                    this.SetErrorResponseType();
                    throw new InvalidRequestException(RequestErrorType.InvalidParameters, "No DeviceIDs are given that should be processed.");
                }
            }

            if (this.Action == DeviceAction.Get || this.Action == DeviceAction.Remove)
            {
                // Get, Remove
                if (!this.RequestAll)
                {
                    if (this.RequestedDeviceIDs == null || this.RequestedDeviceIDs.Count == 0)
                    {
                        this.SetErrorResponseType();
                        throw new InvalidRequestException(RequestErrorType.InvalidParameters, "No DeviceIDs are given that should be processed.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the response of this request containing a list of requested device(s).
        /// The response is from the order the request is processed,
        /// that means if the RequestDevice action is <see cref="DeviceAction.Add"/> the added device is the last in the list.
        /// </summary>
        /// <returns>A list of <see cref="CommunicationDevice"/>s.</returns>
        public override object GetResponse()
        {
            return this.Response;
        }

        /// <summary>
        /// Processes this request object on the given device administration.
        /// </summary>
        /// <param name="deviceAdmin">The device admin class used for device operations.</param>
        public void ProcessThisRequest(IDeviceAdministration deviceAdmin)
        {
            // The device administration is required for every action, including Get.
            if (deviceAdmin == null)
            {
                throw new ArgumentNullException("deviceAdmin");
            }

            var devices = new List<CommunicationDevice>();

            List<uint> devIDs;
            if (this.RequestAll)
            {
                // With RequestAll the explicit IDs are ignored entirely, even if some are given.
                devIDs = deviceAdmin.GetAllDeviceIDs();
            }
            else
            {
                devIDs = this.RequestedDeviceIDs;
            }

            // For Add and Modify the device ID in UpdatedDeviceData is appended when not already
            // present, so an Add with no IDs still runs the loop once; UpdatedDeviceData is
            // dereferenced here without a null check, so Validate must run first for Add and
            // Modify has no such check at all.
            if (this.Action == DeviceAction.Add || this.Action == DeviceAction.Modify)
            {
                // In case a new device will be added whose ID is not yet in "devIDs"
                if (devIDs == null)
                {
                    // A fresh list is created so the caller's RequestedDeviceIDs is not touched
                    // when it was null; when it exists, the added ID goes into that same list.
                    devIDs = new List<uint>();
                }

                if (!devIDs.Contains(this.UpdatedDeviceData.DeviceID))
                {
                    devIDs.Add(this.UpdatedDeviceData.DeviceID);
                }
            }

            // With an empty or null ID list nothing is processed and Response becomes an empty
            // list while DataModified keeps its previous value.
            if (devIDs != null && devIDs.Count != 0)
            {
                try
                {
                    CommunicationDevice dev = null;
                    foreach (var devID in devIDs)
                    {
                        // Add ignores devID and acts on UpdatedDeviceData each pass, so with
                        // RequestAll or several IDs the same device is added once per entry and
                        // appears that many times in the response. Modify applies UpdatedDeviceData
                        // to each requested device.
                        switch (this.Action)
                        {
                            case DeviceAction.Get:
                                dev = deviceAdmin.GetDevice(devID);
                                devices.Add(dev);
                                this.DataModified = false;
                                break;

                            case DeviceAction.Add:
                                deviceAdmin.AddDevice(this.UpdatedDeviceData);

                                // The device is read back after adding so the response carries
                                // what the store holds, which may differ from the data passed in.
                                dev = deviceAdmin.GetDevice(this.UpdatedDeviceData.DeviceID);
                                devices.Add(dev);
                                this.DataModified = true;
                                break;

                            case DeviceAction.Modify:
                                // DataModified is overwritten on every pass, so after the loop it
                                // reflects only the last Modify or Remove call, not whether any
                                // call changed data.
                                var modification = (CommunicationDevice)this.UpdatedDeviceData.Clone();
                                modification.DeviceID = devID;
                                this.DataModified = deviceAdmin.ModifyDevice(modification);
                                dev = deviceAdmin.GetDevice(devID);
                                devices.Add(dev);
                                break;

                            case DeviceAction.Remove:
                                // The device is fetched before removal because afterwards it can
                                // no longer be read; the response therefore holds the state as it
                                // was before deletion.
                                dev = deviceAdmin.GetDevice(devID);
                                devices.Add(dev);

                                this.DataModified = deviceAdmin.RemoveDevice(devID);

                                break;
                            default:
                                // Reached only for an action value outside the four handled ones,
                                // after the response type is switched to an error.
                                this.SetErrorResponseType();
                                throw new InvalidOperationException("The action " + this.Action + " is not supported by this version.");
                        }
                    }
                }
                catch (DeviceNotFoundException e)
                {
                    this.ResponseEvent = EventType.DeviceReqError;
                    throw new InvalidRequestException("The DBRequestDevice <" + this.Action + "> for DeviceID " + e.RequestedDeviceID + " was not successfull. Device not found.", e);
                }
                catch (DeviceManagerException e)
                {
                    this.ResponseEvent = EventType.DeviceReqError;
                    throw new InvalidRequestException("The DBRequestDevice <" + this.Action + "> for DeviceID " + e.RequestedDeviceID + " was not successfull.", e);
                }
            }

            // Response is always a new list on success, never null, even when nothing was
            // processed.
            this.Response = devices;
        }

        /// <summary>
        /// Sets the response type depending on the current action type.
        /// <see cref="DBRequestDevice.Action"/> must not be changed between request processing and client response event
        /// since error event handling depends on its original value.
        /// </summary>
        public override void SetErrorResponseType()
        {
            this.responseType = EventType.DeviceReqError;
        }
    }
}
