using System;
using System.Collections;
using System.Collections.Generic;

using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace CrtImplementationDetails
{
    // The app domain unload event fires when an app domain is unloaded.  It can either be via a call
    // to AppDomain.Unload, or when an app domain is unloaded when an AppDomain is killed or a process
    // shuts down.
    internal class ModuleUninitializer : System.Collections.Stack
    {
        /// <summary>
        /// Guards the handler stack during registration and shutdown.
        /// </summary>
        private static object s_syncRoot;
        internal static ModuleUninitializer s_instance;

        // This object is only instantiated here, in a class constructor.
        [SecurityCritical]
        static ModuleUninitializer()
        {
            s_syncRoot = new object();
            s_instance = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // Subscribes one handler to both events, so registered handlers can run more than
            // once.
            EventHandler handler = new EventHandler(DoShutdown);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void DoShutdown(object sender, EventArgs e)
        {
            lock (s_syncRoot)
            {
                // Invoke every registered EventHandler.
                IEnumerator en = this.GetEnumerator();
                while (en.MoveNext())
                {
                    EventHandler del = ((EventHandler)en.Current);
                    del(sender, e);
                }
            }
        }

        [SecuritySafeCritical]
        internal void RegisterDelegate(EventHandler h)
        {
            lock (s_syncRoot)
            {
                // Prepares the handler early so it can run during shutdown without further
                // compilation.
                RuntimeHelpers.PrepareDelegate(h);
                this.Push(h);
            }
        }
    }
}
