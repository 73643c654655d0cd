/*
 * Binds the native BlueRadioProc library. Packed structs mirror its connection and version
 * records, and Cdecl delegates mirror each callback it makes. A static table of those delegates is
 * copied and handed to BlueRadioProc_Open when an instance is built. The callbacks shown here look
 * up the current instance in BlueRadioProc.proc, do nothing when it is null, and raise OnBRPEvent
 * with bytes copied out of native memory. A transmitted packet reaches the protocol twice: first
 * as raw bytes for its sent-packet handlers, then as a managed copy in the TransmitComplete event.
 */
using System;
using System.Runtime.InteropServices;

using NorraVio.Utility;

namespace NorraVio.Shared
{
    /// <summary>
    /// One connection as the driver holds it: the remote address, the passkey and the status and
    /// flags words.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct HConn
    {
        /// <summary>
        /// With Pack = 1 the fields sit back to back with no padding, so the struct is 17 bytes: 6
        /// address bytes, 7 passkey bytes read as zero-terminated text, then two 16-bit words.
        /// </summary>
        public fixed byte Address[6];
        public fixed sbyte Passkey[7];
        public UInt16 Status;
        public UInt16 Flags;
    }

    /// <summary>
    /// The driver's version text, "x.y.z-suffix".
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct BRInfo
    {
        /// <summary>
        /// A fixed 32-byte text buffer; BlueRadioProc_FirmwareVersion returns a pointer to this
        /// record.
        /// </summary>
        public fixed sbyte Version[32];
    }

    /// <summary>
    /// The native BlueRadioProc driver: its functions and the callback table it is opened with.
    /// </summary>
    public partial class BlueRadioProc
    {
        #region Driver callbacks

        /// <summary>
        /// All delegates use Cdecl, the same convention the DllImports below declare for the
        /// driver.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ReasonCallback(UInt16 reason);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void HandleCallback(HConn* handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void HandleReasonCallback(HConn* handle, UInt16 reason);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void PairRequestCallback(HConn* handle, UInt16 flags, byte* address);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void PasskeyCallback(HConn* handle, sbyte* passkey);

        /// <summary>
        /// The only callback that answers the driver. It gets the received bytes and a pointer to
        /// their length, and returns a byte result; RadioTests expects that byte to follow the
        /// protocol's parse result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate byte ReceiveDataCallback(byte* buffer, UInt32* len);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void NotifyCallback();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void DataCallback(byte* data, UInt32 len);

        /// <summary>
        /// The table handed to BlueRadioProc_Open, in the driver's order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BRCallbacks
        {
            /// <summary>
            /// Marshalled as consecutive function pointers in declaration order. Reordering, adding
            /// or removing a field shifts every later entry the driver calls.
            /// </summary>
            public ReasonCallback ErrorCritical;
            public HandleCallback Connect;
            public HandleReasonCallback Disconnect;
            public PairRequestCallback DevicePairRequest;
            public HandleReasonCallback DeviceUnpair;
            public HandleReasonCallback DevicePairFail;
            public HandleCallback PasskeyRequest;
            public PasskeyCallback PasskeyDisplay;
            public HandleReasonCallback Status;
            public HandleCallback ConnParamUpdated;
            public ReceiveDataCallback Receive;
            public NotifyCallback ScanComplete;
            public DataCallback DeviceScanned;
            public DataCallback TransmitComplete;
        }

        /// <summary>
        /// Static, so the delegates the driver calls are never collected.
        /// </summary>
        private static readonly unsafe BRCallbacks callbacks = new BRCallbacks
        {
            ErrorCritical = ErrorCriticalCallback,
            Connect = ConnectCallback,
            Disconnect = DisconnectCallback,
            DevicePairRequest = DevicePairRequestCallback,
            DeviceUnpair = DeviceUnpairCallback,
            DevicePairFail = DevicePairFailCallback,
            PasskeyRequest = PasskeyRequestCallback,
            PasskeyDisplay = PasskeyDisplayCallback,
            Status = StatusCallback,
            ConnParamUpdated = ConnParamUpdatedCallback,
            Receive = ReceiveCallback,
            ScanComplete = ScanCompleteCallback,
            DeviceScanned = DeviceScannedCallback,
            TransmitComplete = TransmitCompleteCallback,
        };

        #endregion

        #region Driver functions

        /// <summary>
        /// Library name the runtime resolves when the first driver function is called.
        /// </summary>
        private const string Driver = "BlueRadioProc";

        /// <summary>
        /// The serial string is marshalled with DllImport's default Ansi CharSet, and the table is
        /// passed by reference as a pointer to its block of function pointers.
        /// </summary>
        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_Open(String serial, ref BRCallbacks callbacks);

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_Close();

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_CallbacksFlags(UInt16 flags);

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern byte BlueRadioProc_IsReady();

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_ConnHandleTimeoutMs(UInt16 ms);

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_Scan();

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_ScanCancel();

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern byte BlueRadioProc_ScanIsRunning();

        /// <summary>
        /// The byte array is passed as a pointer to its first element, so the driver reads the raw
        /// address bytes during the call.
        /// </summary>
        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_Connect(byte[] address);

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BlueRadioProc_Disconnect();

        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void BlueRadioProc_Send(byte* data, UInt32 len);

        /// <summary>
        /// Returns a pointer into driver memory, not a managed copy.
        /// </summary>
        [DllImport(Driver, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe BRInfo* BlueRadioProc_FirmwareVersion();

        #endregion

        /// <summary>
        /// protocol is the one that parses every received and transmitted packet for this instance.
        /// </summary>
        private BlueRadioProc(Protocol protocol, String serial)
        {
            this.protocol = protocol;
            this.connected = false;
            this.disposing = false;

            // A static readonly field cannot be passed by ref here, so it is copied first. The
            // copy holds the same delegate objects, and the static field keeps those objects
            // reachable for as long as the driver may call them.
            BRCallbacks table = callbacks;
            BlueRadioProc_Open(serial, ref table);
        }

        public void Connect(BluetoothAddress address)
        {
            // Raw is expected to hold the 6 bytes the driver's address fields use.
            BlueRadioProc_Connect(address.Raw);
        }

        internal static unsafe void DeviceScannedCallback(byte* data, uint len)
        {
            // Only NotImplementedException is caught, so it does not unwind into the native
            // caller; any other exception propagates.
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    // The pointer belongs to the driver, so the bytes are copied for handlers that
                    // keep them; len 0 gives an empty array.
                    Byte[] scanned = new Byte[len];
                    Marshal.Copy(new IntPtr(data), scanned, 0x00, scanned.Length);

                    // proc is read into a local so that the sender and the raise use one instance.
                    BlueRadioProc local = BlueRadioProc.proc;
                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            BRPEventArgs.EventTypeEnum.DeviceScanned,
                            scanned));
                }
            }
            catch (NotImplementedException)
            {
            }
        }

        /// <summary>
        /// Reports the sent packet to the protocol's sent callbacks, then raises TransmitComplete
        /// with a copy of the bytes.
        /// </summary>
        internal static unsafe void TransmitCompleteCallback(byte* data, uint len)
        {
            try
            {
                if (BlueRadioProc.proc != null)
                {
                    BlueRadioProc local = BlueRadioProc.proc;
                    // SentPacket parses the raw bytes in place and raises the protocol's
                    // sent-packet handlers, which RadioTests expects for a packet sent through the
                    // protocol.
                    if (local.protocol != null)
                    {
                        local.protocol.SentPacket(data, len);
                    }

                    // Copied after the protocol has seen the bytes, so the TransmitComplete event
                    // carries its own array.
                    Byte[] sent = new Byte[len];
                    Marshal.Copy(new IntPtr(data), sent, 0x00, sent.Length);

                    local.raise_OnBRPEvent(
                        local,
                        new BRPEventArgs(
                            BRPEventArgs.EventTypeEnum.TransmitComplete,
                            sent));
                }
            }
            catch (NotImplementedException)
            {
            }
        }
    }
}
