namespace WelvoVia.Centaur.ModuleRequests
{
    /// <summary>
    /// Event sent back to the client. Each error event is its response's value + 1000
    /// (see ClientRequestBase.SetErrorResponseType); an exit does not fail, and a device request
    /// fails as DeviceReqError.
    /// </summary>
    public enum EventType
    {
        NoResponse = 0,
        AuthenticationSuccess = 1,
        ExitResponse = 2,
        StatusReportResponse = 3,
        SystemSettingsResponse = 4,
        PositionReqResponse = 5,
        DeviceReqResponse = 6,
        AddDevice = 7,
        UpdateDevice = 8,
        DeleteDevice = 9,
        DeviceConfResponse = 10,
        DeviceLastKnownConfResponse = 11,

        RequestError = NoResponse + 1000,
        AuthenticationError = AuthenticationSuccess + 1000,
        StatusReportError = StatusReportResponse + 1000,
        SystemSettingsError = SystemSettingsResponse + 1000,
        PositionReqError = PositionReqResponse + 1000,
        DeviceReqError = DeviceReqResponse + 1000,
        DeviceConfError = DeviceConfResponse + 1000,
        DeviceLastKnownConfError = DeviceLastKnownConfResponse + 1000,
    }

    /// <summary>
    /// Type of a client request.
    /// </summary>
    public enum ClientRequestType
    {
        AuthenticationRequest,
        CloseRequest,
        TextRequest,
        StatusRequest,
        SystemSettingsRequest,
        PosDBRequest,
        DatabaseRequest,
        DeviceDBRequest,
        ConfigurationRequest,
    }

    /// <summary>
    /// Why a request was refused.
    /// </summary>
    public enum RequestErrorType
    {
        NoError,
        InvalidParameters,
        OperationNotSupported,
        UserNotLoggedIn,
        LoginNotAuthenticated,
        DeviceNotFound,
        DeviceDBError,
        OtherError,
    }

    /// <summary>
    /// Groups of server status a StatusRequest asks for.
    /// </summary>
    [System.Flags]
    public enum StatusGroups
    {
        None = 0,
        ConnectedDevices = 1,
        Modem = 2,
    }

    /// <summary>
    /// Whether a SystemSettingsRequest reads or writes settings.
    /// </summary>
    public enum SystemSettingsAction
    {
        Get,
        Set,
    }
}
