/*
 * Turns calls from the native BlueRadios driver into managed events and exposes a few driver
 * controls. Each static callback looks up the single instance held in proc and drops the call when
 * there is none. Otherwise it wraps the raw connection pointer in a new BlueRadioConnectionHandle
 * and the driver's values in a BRPEventArgs whose Type says which fields matter, then raises
 * OnBRPEvent synchronously. Received bytes first pass through the instance's Protocol, whose
 * ParseResult becomes the status byte returned to the driver, and are then copied into a
 * DataReceived event. GetInstance must run before any callback can report anything, and
 * DisposeInstance ends delivery by closing the driver and clearing proc.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

using NorraVio.Utility;

namespace NorraVio.Shared
{
    public partial class BlueRadioProc : IDisposable
    {
        /// <summary>
        /// Event data for every driver event. Each constructor sets Type and fills only the fields
        /// that type uses; the rest keep fixed defaults, so callers should read only the fields
        /// that match Type.
        /// </summary>
        public class BRPEventArgs : EventArgs, IDisposable
        {
            #region Enums

            /// <summary>
            /// Names the event and so which payload fields are filled. CriticalError uses
            /// ErrorCause, Disconnect uses DisconnectCause, PairingRequest uses PairRequestType and
            /// PairRequestFrom, Paired uses PairedStatus, PairFailed uses PairFailedCause,
            /// PasskeyDisplay uses Passkey and Status uses Status. DataReceived, TransmitComplete
            /// and DeviceScanned each use one byte array. Connect, PasskeyRequest and
            /// ConnectionParamsUpdated carry only Connection, and ScanComplete carries nothing.
            /// </summary>
            public enum EventTypeEnum
            {
                CriticalError,
                /// <summary>
                /// Raised by ConnectCallback after the connected flag has become true.
                /// </summary>
                Connect,
                /// <summary>
                /// Raised by DisconnectCallback after the connected flag has become false.
                /// </summary>
                Disconnect,
                /// <summary>
                /// Raised by DevicePairRequestCallback through the three-argument ConnHandleFlags
                /// constructor.
                /// </summary>
                PairingRequest,
                /// <summary>
                /// Among the callbacks in this class, only DeviceUnpairCallback raises it, with the
                /// flags reduced to the pairing-status bits.
                /// </summary>
                Paired,
                PairFailed,
                PasskeyRequest,
                PasskeyDisplay,
                Status,
                ConnectionParamsUpdated,
                /// <summary>
                /// Raised by ReceiveCallback for every known parse result, not only for a full
                /// packet.
                /// </summary>
                DataReceived,
                TransmitComplete,
                DeviceScanned,
                /// <summary>
                /// The only type that the single-argument EventTypeEnum constructor accepts; it is
                /// raised by ScanCompleteCallback.
                /// </summary>
                ScanComplete
            }
            #endregion

            /// <summary>
            /// Private, so code outside this class must use a typed constructor that sets Type
            /// together with its payload.
            /// </summary>
            private BRPEventArgs()
            {
                this.Type = EventTypeEnum.Status;
                this.Connection = null;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                // Every event other than Disconnect keeps BR_DCEVT_LOCAL here, so this value alone
                // does not show that a disconnect happened; check Type first.
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                // The default is the whole pairing-type mask rather than BR_CH_FLG_NONE, so
                // reading PairRequestType on any other event type yields the mask value.
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                // Empty rather than null, so handlers can read Passkey on any event without a null
                // check, except on PasskeyDisplay, where the value passed in is kept as it is.
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Accepts only DataReceived, TransmitComplete or DeviceScanned, storing the bytes in
            /// the field for that type; any other type throws. The array is stored as given, not
            /// copied.
            /// </summary>
            public BRPEventArgs(EventTypeEnum type, Byte[] data)
            {
                this.Type = type;
                this.Connection = null;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;

                // There is no null check on data, so a null array is stored and reported as null.
                if (type == EventTypeEnum.DataReceived)
                {
                    Received = data;
                }
                else if (type == EventTypeEnum.TransmitComplete)
                {
                    Transmitted = data;
                }
                else if (type == EventTypeEnum.DeviceScanned)
                {
                    ScanData = data;
                }
                else
                {
                    // Thrown after every field is set, but the caller never receives the object,
                    // so no args object with a mismatched Type escapes.
                    throw new System.InvalidOperationException("BRPEventArgs created with invalid type!");
                }
            }

            /// <summary>
            /// The only constructor that produces ConnectionParamsUpdated.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle)
            {
                this.Type = EventTypeEnum.ConnectionParamsUpdated;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Produces a Status event; the status value is stored without a range check.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle, ConnHandleStatus reason)
            {
                this.Type = EventTypeEnum.Status;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = reason;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Produces PasskeyDisplay; this is the only overload that sets Passkey to something
            /// other than empty.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle, String passkey)
            {
                this.Type = EventTypeEnum.PasskeyDisplay;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = passkey;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Produces PairFailed, with reason stored as PairFailedCause.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle, PairFailedReason reason)
            {
                this.Type = EventTypeEnum.PairFailed;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = reason;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// This overload produces Paired, while the three-argument ConnHandleFlags overload
            /// produces PairingRequest, so the overload chosen decides the event type.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle, ConnHandleFlags status)
            {
                this.Type = EventTypeEnum.Paired;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                // The status is stored as given, with no masking of its own; DeviceUnpairCallback
                // applies the mask before calling this overload.
                this.PairedStatus = status;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Produces PairingRequest; besides Connection, only PairRequestType and
            /// PairRequestFrom are filled.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle, ConnHandleFlags type, BluetoothAddress address)
            {
                this.Type = EventTypeEnum.PairingRequest;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = type;
                this.PairRequestFrom = address;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Produces Disconnect, with reason stored as DisconnectCause.
            /// </summary>
            public BRPEventArgs(BlueRadioConnectionHandle handle, DisconnectReason reason)
            {
                this.Type = EventTypeEnum.Disconnect;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = reason;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Accepts only Connect or PasskeyRequest; any other type throws.
            /// </summary>
            public BRPEventArgs(EventTypeEnum type, BlueRadioConnectionHandle handle)
            {
                this.Type = type;
                this.Connection = handle;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;

                // Connect and PasskeyRequest carry only the connection, so they share this
                // overload; any other type is rejected, since this overload has no parameter for
                // that type's payload.
                switch (type)
                {
                    case EventTypeEnum.Connect:
                    case EventTypeEnum.PasskeyRequest:
                        {
                            break;
                        }
                    default:
                        {
                            throw new System.InvalidOperationException("BRPEventArgs created with invalid type!");
                        }
                }
            }

            /// <summary>
            /// Produces CriticalError, with Connection left null.
            /// </summary>
            public BRPEventArgs(CriticalErrorReason reason)
            {
                this.Type = EventTypeEnum.CriticalError;
                this.Connection = null;
                this.ErrorCause = reason;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;
            }

            /// <summary>
            /// Accepts only ScanComplete.
            /// </summary>
            public BRPEventArgs(EventTypeEnum type)
            {
                this.Type = type;
                this.Connection = null;
                this.ErrorCause = CriticalErrorReason.BR_CEEVT_NOT_SUPPORTED;
                this.DisconnectCause = DisconnectReason.BR_DCEVT_LOCAL;
                this.PairRequestType = ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK;
                this.PairRequestFrom = null;
                this.PairedStatus = ConnHandleFlags.BR_CH_FLG_NONE;
                this.PairFailedCause = PairFailedReason.BR_PFEVT_NOT_SUPPORTED;
                this.Passkey = String.Empty;
                this.Status = ConnHandleStatus.BR_CH_STS_NONE;
                this.Received = null;
                this.Transmitted = null;
                this.ScanData = null;

                // Checked after the fields are set. ScanComplete is the one type that needs
                // neither a payload nor a connection.
                if (type != EventTypeEnum.ScanComplete)
                {
                    throw new System.InvalidOperationException("BRPEventArgs created with invalid type!");
                }
            }

            #region Properties

            /// <summary>
            /// Setters are private, so an args object cannot change after construction, except
            /// through the contents of its byte arrays, which stay shared with whoever passed them
            /// in.
            /// </summary>
            public EventTypeEnum Type { get; private set; }

            /// <summary>
            /// Null on CriticalError, ScanComplete and the byte-array events. The callbacks create
            /// a new wrapper for every event, so events raised for the same connection never share
            /// a Connection object.
            /// </summary>
            public BlueRadioConnectionHandle Connection { get; private set; }

            public CriticalErrorReason ErrorCause { get; private set; }

            public DisconnectReason DisconnectCause { get; private set; }

            public ConnHandleFlags PairRequestType { get; private set; }

            /// <summary>
            /// Null except on PairingRequest, where it is built from the twelve hex digits of the
            /// six address bytes.
            /// </summary>
            public BluetoothAddress PairRequestFrom { get; private set; }

            public ConnHandleFlags PairedStatus { get; private set; }

            public PairFailedReason PairFailedCause { get; private set; }

            public String Passkey { get; private set; }

            public ConnHandleStatus Status { get; private set; }

            /// <summary>
            /// Received, Transmitted and ScanData are null unless Type is DataReceived,
            /// TransmitComplete or DeviceScanned respectively.
            /// </summary>
            public byte[] Received { get; private set; }

            public byte[] Transmitted { get; private set; }

            public byte[] ScanData { get; private set; }

            #endregion

            #region Methods

            private void DisposeManaged()
            {
            }

            /// <summary>
            /// Disposing the args leaves Connection and the byte arrays untouched.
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
        }

        #region Fields

        /// <summary>
        /// Single process-wide instance. The static native callbacks deliver events through it and
        /// drop them while it is null.
        /// </summary>
        internal static BlueRadioProc proc = null;

        #endregion

        #region Events

        /// <summary>
        /// Invoked synchronously on the thread that entered the static callback, with the instance
        /// as sender, so a slow handler delays the return to the driver.
        /// </summary>
        public event EventHandler<BRPEventArgs> OnBRPEvent;

        #endregion

        #region Fields

        /// <summary>
        /// When null, ReceiveCallback neither parses nor reports received bytes and returns 0x04 to
        /// the driver.
        /// </summary>
        private Protocol protocol;
        /// <summary>
        /// Reflects only the most recent Connect or Disconnect callback; no driver query updates
        /// it.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Set once DisposeManaged's driver calls have returned, and never cleared. It is separate
        /// from the disposing parameter of Dispose.
        /// </summary>
        private bool disposing;

        #endregion

        #region Methods

        #region BRPEventArgs

        protected void raise_OnBRPEvent(
            Object sender,
            BRPEventArgs e)
        {
            // Reads the event once, so the null check and the invocation use the same delegate
            // even if handlers are added or removed in between.
            EventHandler<BRPEventArgs> handler = this.OnBRPEvent;
            if (handler != null)
            {
                // Handlers run in subscription order. An exception stops the remaining handlers
                // and propagates to the callback that raised the event.
                handler(sender, e);
            }
        }

        #endregion

        #region Acquisition methods

        /// <summary>
        /// Arguments take effect only on the first call; later calls return the existing instance
        /// and ignore protocol and serial. There is no locking, so concurrent first calls can each
        /// create an instance.
        /// </summary>
        public static BlueRadioProc GetInstance(
            Protocol protocol, 
            String serial)
        {
            if (BlueRadioProc.proc == null)
            {
                BlueRadioProc.proc = new BlueRadioProc(protocol, serial);
            }

            return BlueRadioProc.proc;
        }

        /// <summary>
        /// Nulls the instance after disposing it, so callbacks arriving afterwards are ignored and
        /// the next GetInstance builds a new one.
        /// </summary>
        public static void DisposeInstance()
        {
            // With no instance present this does nothing, so repeated calls are harmless.
            if (BlueRadioProc.proc != null)
            {
                IDisposable disposable = BlueRadioProc.proc;
                if (disposable != null)
                {
                    disposable.Dispose();
                }

                // Cleared only after Dispose returns, so callbacks arriving during disposal still
                // find the instance and raise events. If Dispose throws, proc keeps the instance.
                BlueRadioProc.proc = null;
            }
        }

        #endregion

        #region Control methods

        public void Initialize()
        {
        }

        #endregion

        #region Helper methods

        public bool IsReady
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The driver reports ready as the byte 0x01; any other value counts as not ready.
                return BlueRadioProc_IsReady() == 0x01;
            }
        }

        public bool IsConnected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Managed flag set only by ConnectCallback and DisconnectCallback, not by asking
                // the driver.
                return this.connected;
            }
        }

        /// <summary>
        /// The value is passed to the driver unchanged; this class puts no limit on it beyond the 0
        /// to 65535 range of UInt16.
        /// </summary>
        public void SetConnectionTimeout(UInt16 timeoutMs)
        {
            BlueRadioProc_ConnHandleTimeoutMs(timeoutMs);
        }

        /// <summary>
        /// Only requests the disconnect; IsConnected stays true until the driver calls
        /// DisconnectCallback.
        /// </summary>
        public void Disconnect()
        {
            BlueRadioProc_Disconnect();
        }

        /// <summary>
        /// Returns without waiting for the scan; IsScanning asks the driver whether a scan is still
        /// running.
        /// </summary>
        public void StartScan()
        {
            BlueRadioProc_Scan();
        }

        public void CancelScan()
        {
            BlueRadioProc_ScanCancel();
        }

        public bool IsScanning
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Same convention as IsReady: only 0x01 counts as a running scan.
                return BlueRadioProc_ScanIsRunning() == 0x01;
            }
        }

        /// <summary>
        /// Returns the text before the first '-', e.g. "2.1.4-xyz" gives "2.1.4". It returns empty
        /// when there is no '-', when '-' is the first character, or when the driver returns no
        /// info.
        /// </summary>
        public unsafe String FirmwareVersion
        {
            get
            {
                String version = String.Empty;

                // The returned struct is driver memory that this getter reads but does not free.
                BRInfo* info = BlueRadioProc_FirmwareVersion();
                if (info != null)
                {
                    // Version is read up to its first null byte, so it must be terminated.
                    String temp = new String(info->Version);
                    int suffix = temp.IndexOf('-');
                    if (suffix > 0)
                    {
                        version = temp.Substring(0, suffix);
                    }
                    else
                    {
                        version = String.Empty;
                    }
                }

                return version;
            }
        }
        #endregion

        #region Internal Utility Methods

        /// <summary>
        /// The buffer is handed to the driver as it is, so the caller must keep it valid for the
        /// whole call.
        /// </summary>
        internal unsafe void SendData(byte* data, uint len)
        {
            BlueRadioProc_Send(data, len);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The native callbacks below swallow only NotImplementedException; any other exception
        /// thrown by an event handler propagates back into the driver's call.
        /// </summary>
        internal static void ErrorCriticalCallback(UInt16 reason)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    // reason is cast without a range check, so an undefined code reaches handlers
                    // as a raw number.
                    BlueRadioProc.proc.raise_OnBRPEvent(
                        BlueRadioProc.proc,
                        new BRPEventArgs((CriticalErrorReason)reason));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// Clears the connected flag before raising the event, so handlers already see IsConnected
        /// as false.
        /// </summary>
        internal static unsafe void DisconnectCallback(HConn* handle, ushort reason)
        {
            BlueRadioProc local;

            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc.proc.connected = false;

                    local = BlueRadioProc.proc;
                    // handle is wrapped as given; if the driver passes a null pointer, every
                    // getter of the wrapper throws.
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle),
                            (DisconnectReason)reason));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        internal static unsafe void ConnectCallback(HConn* handle)
        {
            BlueRadioProc local;

            try
            {
                if (BlueRadioProc.proc != null)
                {
                    // Sets the connected flag before raising the event, so handlers already see
                    // IsConnected as true.
                    BlueRadioProc.proc.connected = true;

                    local = BlueRadioProc.proc;
                    // Each call wraps the pointer in a new BlueRadioConnectionHandle, so handlers
                    // cannot match this Connection to a later Disconnect event by reference.
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            BRPEventArgs.EventTypeEnum.Connect,
                            new BlueRadioConnectionHandle(handle)));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        internal static unsafe void DevicePairRequestCallback(HConn* handle, ushort flags, byte* address)
        {
            byte i;
            // address must point to at least six readable bytes. Each byte becomes two uppercase
            // hex digits, for example 0x0A gives "0A", so the string always has twelve characters.
            String theAddress = String.Empty;

            try
            {

                if (BlueRadioProc.proc != null)
                {
                    // Reads exactly six bytes from address, in the same format as
                    // BlueRadioConnectionHandle.Address.
                    for (i = 0; i < 6; ++i)
                    {
                        theAddress = String.Concat(theAddress, address[i].ToString("X2"));
                    }

                    BlueRadioProc local = BlueRadioProc.proc;
                    // Only the pairing-type bit of flags is passed on as the pairing request type;
                    // all other bits are dropped.
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle),
                            (ConnHandleFlags)flags & ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_MSK,
                            new BluetoothAddress(theAddress)));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// DevicePairRequestCallback keeps the pairing-type bits of its flags, while this callback
        /// keeps the pairing-status bits, so each event type sees a different part of the same
        /// flags value.
        /// </summary>
        internal static unsafe void DeviceUnpairCallback(HConn* handle, ushort flags)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    // Masks flags to the pairing-status bits and reports them as a Paired event.
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle),
                            (ConnHandleFlags)flags & ConnHandleFlags.BR_CH_FLG_PAIR_STS_MSK));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// reason is cast without a range check and becomes PairFailedCause.
        /// </summary>
        internal static unsafe void DevicePairFailCallback(HConn* handle, ushort reason)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle),
                            (PairFailedReason)reason));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// The event carries no passkey; only the connection is passed on.
        /// </summary>
        internal static unsafe void PasskeyRequestCallback(HConn* handle)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            BRPEventArgs.EventTypeEnum.PasskeyRequest,
                            new BlueRadioConnectionHandle(handle)));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        internal static unsafe void PasskeyDisplayCallback(HConn* handle, sbyte* passkey)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    // PtrToStringAnsi reads up to the first null byte and returns null for a null
                    // pointer, so on this event Passkey can be null, unlike the empty default on
                    // other events.
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle),
                            Marshal.PtrToStringAnsi(new IntPtr(passkey))));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// reason is cast without a range check and comes from the driver's argument, not from the
        /// handle's Status property.
        /// </summary>
        internal static unsafe void StatusCallback(HConn* handle, ushort reason)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle),
                            (ConnHandleStatus)reason));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// Only the connection is passed on; the event does not say which parameter changed.
        /// </summary>
        internal static unsafe void ConnParamUpdatedCallback(HConn* handle)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            new BlueRadioConnectionHandle(handle)));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// Returns a status byte to the driver: 0x02 for Full, 0x04 for NoMatch (also used when
        /// there is no instance or protocol), 0x00 for Matching and 0x06 for Fail.
        /// </summary>
        internal static unsafe byte ReceiveCallback(byte* buffer, uint* len)
        {
            byte result = 0x04;
            // Stays null unless a protocol is present and the parse result is one of the four
            // known values.
            Byte[] raw = null;

            if (BlueRadioProc.proc == null)
            {
                return result;
            }
            else
            {
                // Read once into a local, so this call uses a single protocol reference
                // throughout.
                Protocol protocol = BlueRadioProc.proc.protocol;
                if (protocol != null)
                {
                    // DataReceived below fires for every known result, NoMatch and Fail included,
                    // so handlers also receive bytes that did not form a packet.
                    Protocol.ParseResult parsed = protocol.ReceivePacket(buffer, len);
                    switch (parsed)
                    {
                        case Protocol.ParseResult.Full:
                            {
                                result = 0x02;
                                break;
                            }
                        case Protocol.ParseResult.NoMatch:
                            {
                                // This is the same byte as the initial value, the one also
                                // returned when there is no instance or no protocol.
                                result = 0x04;
                                break;
                            }
                        case Protocol.ParseResult.Matching:
                            {
                                result = 0x00;
                                break;
                            }
                        case Protocol.ParseResult.Fail:
                            {
                                result = 0x06;
                                break;
                            }
                        default:
                            {
                                // Thrown outside the try below, so it propagates to the driver.
                                throw new NotImplementedException(
                                    String.Concat(
                                        "Unknown/unsupported parsing result ",
                                        parsed.ToString(),
                                        "!"));
                            }
                    }

                    // A NotImplementedException from a handler is swallowed here, so the status
                    // byte is still returned; any other exception leaves the method without
                    // returning it.
                    try
                    {
                        // Copies *len bytes after ReceivePacket has run, so the DataReceived event
                        // reports the length as the protocol left it. Zero gives an empty array.
                        raw = new Byte[*len];
                        Marshal.Copy(new IntPtr(buffer), raw, 0x00, raw.Length);

                        BlueRadioProc local = BlueRadioProc.proc;
                        local.raise_OnBRPEvent(
                            local,
                            new BRPEventArgs(
                                BRPEventArgs.EventTypeEnum.DataReceived,
                                raw));
                    }
                    catch (NotImplementedException)
                    {
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Takes no arguments, so the ScanComplete event has no connection and no data.
        /// </summary>
        internal static void ScanCompleteCallback()
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(BRPEventArgs.EventTypeEnum.ScanComplete));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The disposing flag stops callbacks from being switched off and the driver from being
        /// closed a second time.
        /// </summary>
        private void DisposeManaged()
        {
            if (!this.disposing)
            {
                BlueRadioProc_CallbacksFlags(0x02);
                BlueRadioProc_Close();
                // Set only after both driver calls return, so if either call throws, a later
                // Dispose(true) runs both of them again.
                this.disposing = true;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                // The finalizer path does not check or set the flag, so it closes the driver
                // without guarding against a second close.
                BlueRadioProc_CallbacksFlags(0x02);
                BlueRadioProc_Close();
            }
        }

        public void Dispose()
        {
            // Goes through DisposeManaged, so calling Dispose repeatedly closes the driver only
            // once.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
