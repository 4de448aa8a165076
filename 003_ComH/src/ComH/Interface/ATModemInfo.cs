namespace ComH.Interface
{
    /// <summary>
    /// Modem outcome codes. The order sets the numbers from OK = 0 up, so new members go at the end
    /// to keep stored or sent values stable.
    /// </summary>
    public enum ATModemInfo
    {
        /// <summary>
        /// all good
        /// </summary>
        OK,
        /// <summary>
        /// message was sent correctly from the modem
        /// </summary>
        MsgSent,
        /// <summary>
        /// message was not sent correctly from the modem
        /// </summary>
        MsgNotSent,
        /// <summary>
        /// SMS message sent without giving phoneno where to send it
        /// </summary>
        SMSwithoutPhoneNo,
        /// <summary>
        /// new Message arrived
        /// </summary>
        NewMsg,
        /// <summary>
        /// incorrect termination - data flow end is wrong
        /// </summary>
        Terminated
    }
}
