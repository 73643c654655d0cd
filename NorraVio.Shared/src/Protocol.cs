/*
 * Base class for packet protocols that keeps lists of callbacks for received and for sent packets,
 * keyed by payload struct type, and passes raw outgoing bytes to OnSend subscribers. Subclasses
 * implement SendPacket, ReceivePacket and SentPacket, and call raiseReceivePacketEvent or
 * raiseSentPacketEvent with a decoded payload; the list chosen is the one stored under typeof(T).
 * Registering and unregistering take a write lock, while raising takes a read lock. Each direction
 * has its own lock, so work on received callbacks never waits on sent ones. An instance built with
 * the sharing constructor uses the same dictionaries and locks as its source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

using NorraVio.Utility;

namespace NorraVio.Shared
{
    public abstract class Protocol : IDisposable
    {
        #region Enums

        /// <summary>
        /// Returned by ReceivePacket, which subclasses implement, to report how the bytes it was
        /// given parsed.
        /// </summary>
        public enum ParseResult
        {
            Full,
            NoMatch,
            Matching,
            Fail,
        };
        #endregion

        #region Delegates

        /// <summary>
        /// Handlers receive a pointer and a byte count rather than a managed buffer.
        /// </summary>
        public unsafe delegate void SendPacketHandler(byte* toSend, uint len);

        /// <summary>
        /// Typed callbacks are stored as plain Delegate in lists keyed by typeof(P), so one
        /// dictionary holds lists for every payload type.
        /// </summary>
        public delegate void ReceivePacketHandler<P>(P payload);

        public delegate void SentPacketHandler<P>(P payload);

        #endregion

        #region Events

        /// <summary>
        /// Virtual, so a subclass may override how subscriptions are stored; raise_OnSend reads
        /// whatever this event returns.
        /// </summary>
        public virtual event SendPacketHandler OnSend;

        #endregion

        #region Fields

        /// <summary>
        /// A key stays in the dictionary once added, even after unregistering empties its list,
        /// because removal only touches the list.
        /// </summary>
        private readonly Dictionary<Type, List<Delegate>> ReceivePacketCallbacks = new Dictionary<Type, List<Delegate>>();
        private readonly Dictionary<Type, List<Delegate>> SentPacketCallbacks = new Dictionary<Type, List<Delegate>>();
        /// <summary>
        /// Created with the default no-recursion policy, so a thread holding the read lock while
        /// raising cannot also take the write lock to register or unregister.
        /// </summary>
        private readonly ReaderWriterLockSlim receiveEventLock;
        private readonly ReaderWriterLockSlim sentEventLock;

        #endregion

        #region Constructors and Destructors

        protected Protocol()
        {
            this.receiveEventLock = new ReaderWriterLockSlim();
            this.sentEventLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Shares the callback dictionaries with the source, so registrations made through either
        /// object reach both, and shares their locks, so the two objects exclude each other while
        /// touching the shared lists.
        /// </summary>
        public Protocol(Protocol from)
        {
            this.receiveEventLock = from.receiveEventLock;
            this.sentEventLock = from.sentEventLock;

            this.ReceivePacketCallbacks = from.ReceivePacketCallbacks;
            this.SentPacketCallbacks = from.SentPacketCallbacks;
        }

        #endregion

        #region Methods

        #region General/Other

        private void DisposeManaged()
        {
        }

        /// <summary>
        /// Runs DisposeManaged only when passed true, which Dispose() does.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region OnSend Events

        protected virtual unsafe void raise_OnSend(byte* toSend, uint len)
        {
            // The event is copied to a local first, so a handler removed on another thread between
            // the null check and the call cannot make the call hit null.
            SendPacketHandler handler = this.OnSend;
            if (handler != null)
            {
                handler(toSend, len);
            }
        }

        #endregion

        #region Tagged Callbacks

        public abstract void SendPacket<P>(P payload) where P : struct;

        /// <summary>
        /// len is passed by pointer, so an implementation can write a count back to the caller
        /// through it.
        /// </summary>
        internal abstract unsafe ParseResult ReceivePacket(byte* data, uint* len);

        internal abstract unsafe void SentPacket(byte* data, uint len);

        /// <summary>
        /// Adds callback to the list for typeof(P) and creates that list on first use. A null
        /// callback is ignored. A delegate equal to one already listed, meaning the same target and
        /// method, is not added twice.
        /// </summary>
        public virtual void RegisterReceivePacketEvent<P>(ReceivePacketHandler<P> callback) where P : struct
        {
            if (callback == null)
            {
                return;
            }

            // The write lock covers the whole check-and-add, so two threads registering the first
            // callback for a type cannot both reach Dictionary.Add, which throws on a duplicate
            // key.
            this.receiveEventLock.EnterWriteLock();
            try
            {
                List<Delegate> callbacks;

                if (this.ReceivePacketCallbacks.ContainsKey(typeof(P)))
                {
                    callbacks = this.ReceivePacketCallbacks[typeof(P)];

                    if (!callbacks.Contains(callback))
                    {
                        callbacks.Add(callback);
                    }
                }
                else
                {
                    callbacks = new List<Delegate>();
                    callbacks.Add(callback);

                    this.ReceivePacketCallbacks.Add(typeof(P), callbacks);
                }
            }
            finally
            {
                this.receiveEventLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes one equal delegate if present; null, an unknown type or an absent delegate
        /// leaves everything unchanged.
        /// </summary>
        public virtual void UnregisterReceivePacketEvent<P>(ReceivePacketHandler<P> callback) where P : struct
        {
            if (callback == null)
            {
                return;
            }

            this.receiveEventLock.EnterWriteLock();
            try
            {
                if (this.ReceivePacketCallbacks.ContainsKey(typeof(P)))
                {
                    List<Delegate> callbacks = this.ReceivePacketCallbacks[typeof(P)];

                    if (callbacks.Contains(callback))
                    {
                        callbacks.Remove(callback);
                    }
                }
            }
            finally
            {
                this.receiveEventLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same rules as RegisterReceivePacketEvent, applied to the sent-packet list and its lock.
        /// </summary>
        public virtual void RegisterSentPacketEvent<P>(SentPacketHandler<P> callback) where P : struct
        {
            if (callback == null)
            {
                return;
            }

            this.sentEventLock.EnterWriteLock();
            try
            {
                List<Delegate> callbacks;

                if (this.SentPacketCallbacks.ContainsKey(typeof(P)))
                {
                    callbacks = this.SentPacketCallbacks[typeof(P)];

                    if (!callbacks.Contains(callback))
                    {
                        callbacks.Add(callback);
                    }
                }
                else
                {
                    callbacks = new List<Delegate>();
                    callbacks.Add(callback);

                    this.SentPacketCallbacks.Add(typeof(P), callbacks);
                }
            }
            finally
            {
                this.sentEventLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same rules as UnregisterReceivePacketEvent, applied to the sent-packet list and its
        /// lock.
        /// </summary>
        public virtual void UnregisterSentPacketEvent<P>(SentPacketHandler<P> callback) where P : struct
        {
            if (callback == null)
            {
                return;
            }

            this.sentEventLock.EnterWriteLock();
            try
            {
                if (this.SentPacketCallbacks.ContainsKey(typeof(P)))
                {
                    List<Delegate> callbacks = this.SentPacketCallbacks[typeof(P)];

                    if (callbacks.Contains(callback))
                    {
                        callbacks.Remove(callback);
                    }
                }
            }
            finally
            {
                this.sentEventLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Passes the payload, boxed in a one-element array, to each callback listed under
        /// typeof(T), in registration order. The list for typeof(T) only ever holds
        /// SentPacketHandler&lt;T&gt;, so the argument type matches. Holding the read lock lets
        /// several raisers run at once while registration waits.
        /// </summary>
        internal void raiseSentPacketEvent<T>(T payload) where T : struct
        {
            this.sentEventLock.EnterReadLock();
            try
            {
                if (this.SentPacketCallbacks.ContainsKey(typeof(T)))
                {
                    List<Delegate> callbacks = this.SentPacketCallbacks[typeof(T)];
                    for (int i = 0; i < callbacks.Count; ++i)
                    {
                        // A NotImplementedException from EventUtil.FireAndForget is swallowed, so
                        // the remaining callbacks still get the payload. Any other exception ends
                        // the loop and propagates once the finally block releases the lock.
                        try
                        {
                            EventUtil.FireAndForget(
                                callbacks[i],
                                new Object[] {
                                        payload
                                });
                        }
                        catch (NotImplementedException)
                        {
                        }
                    }
                }
            }
            finally
            {
                this.sentEventLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Mirror of raiseSentPacketEvent for received payloads, using the receive list and lock.
        /// Subclasses call it with each payload they decode.
        /// </summary>
        internal void raiseReceivePacketEvent<T>(T payload) where T : struct
        {
            this.receiveEventLock.EnterReadLock();
            try
            {
                if (this.ReceivePacketCallbacks.ContainsKey(typeof(T)))
                {
                    List<Delegate> callbacks = this.ReceivePacketCallbacks[typeof(T)];
                    for (int i = 0; i < callbacks.Count; ++i)
                    {
                        try
                        {
                            EventUtil.FireAndForget(
                                callbacks[i],
                                new Object[] {
                                        payload
                                });
                        }
                        catch (NotImplementedException)
                        {
                        }
                    }
                }
            }
            finally
            {
                this.receiveEventLock.ExitReadLock();
            }
        }

        #endregion

        #endregion
    }
}
