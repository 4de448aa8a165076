/*
 * Static front for one NotificationHandler instance: Initialise creates it and reports creation
 * failure as FailedToInitialise, and the three notify methods forward to it.
 */
using ComH.Enums;

namespace ComH.NotificationH
{
    /// <summary>
    /// Initializes the Notification handler and provides a uniform access.
    /// </summary>
    internal static class NotifyHComIF
    {

        static NotificationHandler notifyH;

        internal static GenError Initialise()
        {
            try
            {
                notifyH = new NotificationHandler();
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("E: NotifyHandler - failed to create instance");
                return GenError.FailedToInitialise;
            }
            return GenError.OK;
        }
        /// <summary>
        /// Calling any notify method before a successful Initialise dereferences a null handler and
        /// throws NullReferenceException.
        /// </summary>
        internal static void MsgNotify(object msg)
        {
            notifyH.MsgNotify(msg);
        }
        internal static void ErrorNotify(object error)
        {
            notifyH.ErrorNotify(error);
        }
        internal static void StatusNotify(object infos)
        {
            notifyH.StatusNotify(infos);
        }
    }
}
