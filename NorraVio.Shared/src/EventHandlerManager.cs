/*
 * Keeps a stack of handlers to run when the application domain unloads or the process exits. The
 * single Instance is built during type initialization and subscribes OnUnload to both events.
 * Register prepares a handler and pushes it under _lock, and OnUnload walks the stack under the
 * same lock, so the most recently registered handler runs first. An exception from one handler
 * skips the handlers below it, though the finally still releases the lock.
 */
using System;
using System.Collections;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;

class EventHandlerManager : Stack {
    [SecuritySafeCritical]
    private EventHandlerManager() {
        EventHandler handler = new EventHandler(OnUnload);
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }

    [SecuritySafeCritical]
    internal void Register(EventHandler H) {
        bool lockTaken = false;

        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(_lock, ref lockTaken);

            RuntimeHelpers.PrepareDelegate(H);
            Push(H);
        }
        finally {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    [PrePrepareMethod]
    [SecurityCritical]
    private void OnUnload(object sender, EventArgs args) {
        bool lockTaken = false;

        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(_lock, ref lockTaken);

            IEnumerator i = GetEnumerator();
            while (i.MoveNext()) ((EventHandler)i.Current).Invoke(sender, args);
        }
        finally {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    private static object _lock = new object();
    internal static EventHandlerManager Instance = new EventHandlerManager();
}
