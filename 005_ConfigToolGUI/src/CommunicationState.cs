namespace ConfigToolGUI
{
    /// <summary>
    /// States of the connection to the device, see CommunicationStateMachine.
    /// </summary>
    internal enum CommunicationState
    {
        Idle,
        Disconnected,
        Emulated,
        PortFound,
        Connected,
        FirstRequesting,
        Sending,
        ManualRequesting,
        CyclicRequesting
    }

    /// <summary>
    /// Commands that move the communication state machine.
    /// </summary>
    internal enum CommunicationCommand
    {
        Start,
        Stop,
        Emulate,
        FindPort,
        Connect,
        Disconnect,
        RequestFirst,
        Send,
        RequestManualy,
        RequestCyclic
    }
}
