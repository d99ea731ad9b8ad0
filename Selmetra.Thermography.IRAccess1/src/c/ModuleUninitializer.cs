/*
 * Keeps a process-wide stack of cleanup handlers and runs them when the application domain unloads
 * or the process exits. The static constructor makes the single instance, and that instance
 * subscribes to both events. AddHandler pushes handlers and the unload handler walks them, both
 * under one shared lock. Since a Stack enumerates from the top, handlers run in reverse order of
 * registration.
 */
namespace c
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Threading;
    using System.Security;

    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// One lock guards the stack for both registration and unload.
        /// </summary>
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool flag = false;
            // Marks a constrained region, so the finally block that releases the lock can run even
            // under runtime stress.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The flag becomes true only once the lock is held, so the finally block releases
                // it only in that case.
                Monitor.Enter(@lock, ref flag);
                // Preparing the delegate ahead of time lets the unload path call it without
                // further compilation.
                RuntimeHelpers.PrepareDelegate(handler);
                base.Push(handler);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, whose constructor attaches the event
            // handler.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            // The same delegate is attached to both events.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool flag = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);
                IEnumerator enumerator = base.GetEnumerator();
                try
                {
                    // If a handler throws, the loop stops and later handlers do not run; the
                    // finally blocks still dispose the enumerator and release the lock.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler) enumerator.Current)(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
