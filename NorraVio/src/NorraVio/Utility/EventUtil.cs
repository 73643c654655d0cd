/*
 * Runs any delegate asynchronously through one shared wrapper delegate. FireAndForget begins the
 * wrapper, which calls DynamicInvoke on the target. The completion callback then ends the call and
 * closes its wait handle.
 */
using System;

using System.Reflection;
using System.Security.Permissions;

namespace NorraVio.Utility
{
    internal delegate void WrapperInvokeDelegate(Delegate d, object[] args);

    public static class EventUtil
    {
        private static WrapperInvokeDelegate s_wrapperInvoke = new WrapperInvokeDelegate(EventUtil.InvokeWrappedDelegate);
        private static AsyncCallback s_eventWrapperCallback = new AsyncCallback(EventUtil.EndWrapperInvoke);

        public static void FireAndForget(Delegate d, params object[] args)
        {
            s_wrapperInvoke.BeginInvoke(d, args, s_eventWrapperCallback, null);
        }

        public static void InvokeWrappedDelegate(Delegate d, object[] args)
        {
            d.DynamicInvoke(args);
        }

        public static void EndWrapperInvoke(IAsyncResult ar)
        {
            try
            {
                // Exceptions from the target come back wrapped in TargetInvocationException and
                // are discarded, so callers of FireAndForget never see them.
                s_wrapperInvoke.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();
            }

            catch (TargetInvocationException)
            {
            }
        }

    }
}
