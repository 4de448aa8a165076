/*
 * Delivers messages, errors and status updates to the registered ICallbacks object without
 * blocking the caller. MsgNotify, ErrorNotify and StatusNotify each bind a private handler to a
 * delegate field and queue it on the thread pool with the payload. The handler then looks up the
 * callback object and calls the matching method. Because each notification runs on its own pool
 * thread, the order of delivery is not guaranteed.
 */
using ComH.Interface;

namespace ComH.NotificationH
{
    internal class NotificationHandler
    {
        /// <summary>
        /// Each delegate is run on a thread-pool thread.
        /// </summary>
        private delegate void Dlgt_MsgNotify(object msg);
        private Dlgt_MsgNotify dlgt_msgnotify;
        private delegate void Dlgt_ErrorNotify(object error);
        private Dlgt_ErrorNotify dlgt_errornotify;
        private delegate void Dlgt_InfoNotify(object infos);
        private Dlgt_InfoNotify dlgt_infonotify;
        ICallbacks Callbacks;

        internal void MsgNotify(object msg)
        {
            dlgt_msgnotify = new Dlgt_MsgNotify(MsgNotification);
            System.Threading.ThreadPool.QueueUserWorkItem(o => dlgt_msgnotify(o), msg);
        }
        internal void ErrorNotify(object error)
        {
            dlgt_errornotify = new Dlgt_ErrorNotify(ErrorNotification);
            System.Threading.ThreadPool.QueueUserWorkItem(o => dlgt_errornotify(o), error);
        }
        internal void StatusNotify(object infos)
        {
            dlgt_infonotify = new Dlgt_InfoNotify(InfoNotification);
            System.Threading.ThreadPool.QueueUserWorkItem(o => dlgt_infonotify(o), infos);
        }

        private void MsgNotification(object _msg)
        {
            // The callback object is fetched when the work item runs, not when it was queued; if
            // none is registered, the notification is silently dropped.
            Callbacks = Interface.Interface.GetCallbRefs();
            if (Callbacks != null)
            {
                Callbacks.ComHMsgs(_msg);
            }
        }

        private void ErrorNotification(object _error)
        {
            Callbacks = Interface.Interface.GetCallbRefs();
            if (Callbacks != null)
            {
                Callbacks.ComHErrors(_error);
            }
        }

        private void InfoNotification(object _info)
        {
            Callbacks = Interface.Interface.GetCallbRefs();
            if (Callbacks != null)
            {
                Callbacks.ComHStatus(_info);
            }
        }
    }
}
