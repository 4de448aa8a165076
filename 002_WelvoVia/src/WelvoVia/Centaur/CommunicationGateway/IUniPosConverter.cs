using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.CommunicationGateway
{
    /// <summary>
    /// Turns parsed device messages into unified position messages (see UniPosConverter).
    /// </summary>
    public interface IUniPosConverter
    {
        bool CanConvert(DeviceMsgContainer msgContainer);

        UnifiedPositionMessage Convert(DeviceMsgContainer msgContainer);
    }
}
