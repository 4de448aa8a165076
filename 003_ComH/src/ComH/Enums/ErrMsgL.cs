/*
 * Result codes for message-list operations; OK is declared first, so it is the zero value and the
 * default of an unset field of this type.
 */
namespace ComH.Enums
{
    /// <summary>
    /// Enums for List error handling
    /// </summary>
    public enum ErrMsgL
    {
        OK,
        NoObject,
        FailedToWrite,
        FailedToDelete,
        FailedToManipulate,
        FailedToCreateLists,
        FailedToRead,
        ListNotFound,
        MsgNotFound,
        MsgToShort,
        IndexOutOfRange,
        EndReached
    }
}
