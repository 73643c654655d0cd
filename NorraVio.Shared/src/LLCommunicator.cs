/*
 * Drives one radio link for the rest of the program. Public calls such as StartScan, Connect,
 * Disconnect and QueueTransmit only record state and set a slot in signals. WorkerLoop, on its own
 * thread, waits on those slots and makes the matching radio call, and radio callbacks arrive in
 * OnBlueRadioEvent, which turns them into LLCommunicatorEventArgs for subscribers. radioLock
 * guards radio; dataLock guards the connect target, identity fields, transmit queue and reconnect
 * timer; signalLock guards the signals array. Scanned devices are kept by address so Connect can
 * find them, and most public members swallow exceptions and return a default instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using NorraVio.Utility;

namespace NorraVio.Shared {
    public partial class LLCommunicator : IDisposable {
        /// <summary>
        /// The period of the worker's scan timer.
        /// </summary>
        public static readonly TimeSpan ScanInterval = TimeSpan.FromSeconds(15d);
        public static readonly TimeSpan ScanTimeout = TimeSpan.FromMilliseconds(10240d);

        /// <summary>
        /// Each Signal constant is an index into signals and the value WaitAny returns for it;
        /// SignalCount is the bound Signal checks against. Slot 0 must hold a ManualResetEvent and
        /// the other slots Semaphores, as Signal and WorkerLoop cast them. When several slots are
        /// set, WaitAny reports the lowest index, so a stop request wins over pending work.
        /// </summary>
        private const uint SignalStop = 0u;
        private const uint SignalScan = 1u;
        private const uint SignalTransmit = 2u;
        private const uint SignalConnect = 3u;
        private const uint SignalDisconnect = 4u;
        private const uint SignalCount = 5u;

        private static readonly TimeSpan SessionTimeout = TimeSpan.FromMinutes(5d);
        private static readonly string FieldSeparator = ",";
        private static readonly string RangeSeparator = "-";
        private static readonly char[] FieldSeparatorChars = FieldSeparator.ToCharArray();
        private static readonly char[] RangeSeparatorChars = RangeSeparator.ToCharArray();
        private static readonly string ScanDataPrefix = "1AFF8500FF";

        /// <summary>
        /// The singleton is created eagerly with a NorraVioProtocol. RestoreInstance replaces it
        /// after a critical radio error, so callers should read Instance again rather than keep a
        /// reference.
        /// </summary>
        private static LLCommunicator instance = new LLCommunicator(new NorraVioProtocol());
        /// <summary>
        /// Guards the static instance: Instance takes a read lock, while DestroyInstance and
        /// RestoreInstance take an upgradeable read lock and upgrade to write only to swap the
        /// object.
        /// </summary>
        private static ReaderWriterLockSlim instanceLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Starts as an unstarted thread, whose IsAlive is false, so the first critical error
        /// builds and starts a fresh thread; a later error starts another only once the previous
        /// restore has finished.
        /// </summary>
        private static Thread restoreThread = new Thread(new ThreadStart(RestoreInstance));
        private static object syncRoot = new object();

        private BlueRadioProc radio;
        private Protocol protocol;
        private string serialNumber;
        private Thread workerThread;
        private WaitHandle[] signals;
        private EventHandler<LLCommunicatorEventArgs> communicatorEvent;
        /// <summary>
        /// Keyed by radio address and filled by OnDeviceScanned and by Connect(IDeviceIdentifier);
        /// Connect(BluetoothAddress) takes its targets only from here.
        /// </summary>
        private ConcurrentDictionary<BluetoothAddress, IDeviceIdentifier> discoveredDevices;
        private Queue<byte[]> transmitQueue;
        private IDeviceIdentifier connectedTo;
        /// <summary>
        /// Reconnect ticks used so far; OnReconnectTimer raises it and sets it back to 0 when
        /// reconnection ends.
        /// </summary>
        private int keepAliveAttempts;
        private int keepAliveMaxAttempts;
        private Timer reconnectTimer;
        /// <summary>
        /// Value of isAutoScanEnabled saved when the reconnect timer is created, restored when that
        /// timer is disposed.
        /// </summary>
        private bool autoScanBeforeReconnect;
        /// <summary>
        /// Boxed value, null until set; ManufacturedOn also returns null if locking fails.
        /// </summary>
        private ValueType manufacturedOn;
        private ReaderWriterLockSlim radioLock;
        private ReaderWriterLockSlim signalLock;
        private ReaderWriterLockSlim dataLock;
        private bool isDisposed;
        private bool isOpen;
        private bool isConnecting;
        private bool isDisconnecting;
        private bool isNorraVioDataRequiredInScan;
        private bool isStopping;
        private bool isConnectionKeepAlive;
        private bool isAutoScanEnabled;

        protected LLCommunicator() : this(null) {
        }

        /// <summary>
        /// New instances start closed and unconnected, with auto-scan on and a limit of 10
        /// reconnect attempts; radio and signals are left null here.
        /// </summary>
        protected LLCommunicator(Protocol protocol) {
            isDisposed = false;
            isOpen = false;
            isConnecting = false;
            isDisconnecting = false;
            // Scan results are required to carry NorraVio data unless a caller turns this off.
            isNorraVioDataRequiredInScan = true;
            isStopping = false;
            isConnectionKeepAlive = false;
            isAutoScanEnabled = true;
            radio = null;
            this.protocol = protocol;
            serialNumber = string.Empty;
            transmitQueue = new Queue<byte[]>();
            connectedTo = null;
            keepAliveAttempts = 0;
            // With this default and the 1.5 s reconnect timer, ticks 1 to 10 each retry the
            // connection and tick 11, about 16.5 s after the disconnect, gives up.
            keepAliveMaxAttempts = 10;
            reconnectTimer = null;
            radioLock = new ReaderWriterLockSlim();
            signalLock = new ReaderWriterLockSlim();
            dataLock = new ReaderWriterLockSlim();
            discoveredDevices = new ConcurrentDictionary<BluetoothAddress, IDeviceIdentifier>();
        }

        /// <summary>
        /// Can return null after DestroyInstance.
        /// </summary>
        public static LLCommunicator Instance {
            get {
                instanceLock.EnterReadLock();
                try {
                    return instance;
                } finally {
                    instanceLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Close runs under the upgradeable read lock, so Instance readers are not blocked while
        /// the worker stops; the write lock is taken only to dispose and clear the field. Dispose
        /// then calls Close again through Cleanup, which finds no worker or radio left. Afterwards
        /// Instance returns null.
        /// </summary>
        public static void DestroyInstance() {
            instanceLock.EnterUpgradeableReadLock();
            try {
                if (instance != null) {
                    instance.Close();
                    instanceLock.EnterWriteLock();
                    try {
                        IDisposable disposable = instance;
                        if (disposable != null) {
                            disposable.Dispose();
                        }
                        instance = null;
                    } finally {
                        instanceLock.ExitWriteLock();
                    }
                }
            } finally {
                instanceLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Returns "Unknown" instead of failing if entering the lock throws.
        /// </summary>
        public string SerialNumber {
            get {
                string result = string.Empty;
                try {
                    dataLock.EnterReadLock();
                    try {
                        result = serialNumber;
                    } finally {
                        dataLock.ExitReadLock();
                    }
                } catch (Exception) {
                    result = "Unknown";
                }
                return result;
            }
        }

        public bool IsOpen {
            get {
                return isOpen;
            }
        }

        /// <summary>
        /// False when there is no radio or the check throws.
        /// </summary>
        public bool IsConnected {
            get {
                bool result = false;
                try {
                    radioLock.EnterReadLock();
                    try {
                        BlueRadioProc current = radio;
                        if (current != null) {
                            result = current.IsConnected;
                        }
                    } finally {
                        radioLock.ExitReadLock();
                    }
                } catch (Exception) {
                    result = false;
                }
                return result;
            }
        }

        public Protocol ProtocolInUse {
            get {
                return protocol;
            }
        }

        /// <summary>
        /// Both accessors copy the identifier, so the stored target and the caller's object never
        /// share state. Reading with no target throws inside the try and yields null; assigning
        /// null throws the same way and leaves the previous target in place.
        /// </summary>
        public IDeviceIdentifier ConnectedTo {
            get {
                try {
                    dataLock.EnterReadLock();
                    try {
                        return new DeviceIdentifier(connectedTo.SerialNumber, connectedTo.Address, connectedTo.DeviceType);
                    } finally {
                        dataLock.ExitReadLock();
                    }
                } catch (Exception) {
                    return null;
                }
            }
            private set {
                try {
                    dataLock.EnterWriteLock();
                    try {
                        connectedTo = new DeviceIdentifier(value.SerialNumber, value.Address, value.DeviceType);
                    } finally {
                        dataLock.ExitWriteLock();
                    }
                } catch (Exception) {
                }
            }
        }

        public bool IsNorraVioDataRequiredInScan {
            get {
                return isNorraVioDataRequiredInScan;
            }
            set {
                isNorraVioDataRequiredInScan = value;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no radio or the version is blank.
        /// </summary>
        public string FirmwareVersion {
            get {
                string result = string.Empty;
                try {
                    radioLock.EnterReadLock();
                    try {
                        BlueRadioProc current = radio;
                        if (current != null && !string.IsNullOrWhiteSpace(current.FirmwareVersion)) {
                            result = radio.FirmwareVersion;
                        }
                    } finally {
                        radioLock.ExitReadLock();
                    }
                } catch (Exception) {
                    result = string.Empty;
                }
                return result;
            }
        }

        public bool IsDisconnecting {
            get {
                return isDisconnecting;
            }
        }

        public bool IsConnecting {
            get {
                return isConnecting;
            }
        }

        public bool IsConnectionKeepAlive {
            get {
                return isConnectionKeepAlive;
            }
            set {
                isConnectionKeepAlive = value;
            }
        }

        /// <summary>
        /// Number of reconnect ticks allowed after a keep-alive disconnect; OnReconnectTimer reads
        /// it once per tick.
        /// </summary>
        public int ConnectionKeepAliveMaxAttempts {
            get {
                return keepAliveMaxAttempts;
            }
            set {
                keepAliveMaxAttempts = value;
            }
        }

        /// <summary>
        /// While false, StartScan and the periodic scan timer do nothing; a keep-alive disconnect
        /// clears it until reconnection ends.
        /// </summary>
        public bool IsAutoScanEnabled {
            get {
                return isAutoScanEnabled;
            }
            set {
                isAutoScanEnabled = value;
            }
        }

        public ValueType ManufacturedOn {
            get {
                ValueType result = null;
                try {
                    dataLock.EnterReadLock();
                    try {
                        result = manufacturedOn;
                    } finally {
                        dataLock.ExitReadLock();
                    }
                } catch (Exception) {
                    result = null;
                }
                return result;
            }
        }

        private int ConnectionKeepAliveAttempts {
            get {
                return keepAliveAttempts;
            }
            set {
                keepAliveAttempts = value;
            }
        }

        /// <summary>
        /// Handlers are combined into communicatorEvent, which RestoreInstance carries over to the
        /// replacement instance, so subscriptions survive a restore.
        /// </summary>
        public event EventHandler<LLCommunicatorEventArgs> OnLLCommunicatorEvent {
            add {
                communicatorEvent = (EventHandler<LLCommunicatorEventArgs>)Delegate.Combine(communicatorEvent, value);
            }
            remove {
                communicatorEvent = (EventHandler<LLCommunicatorEventArgs>)Delegate.Remove(communicatorEvent, value);
            }
        }

        protected void raise_OnLLCommunicatorEvent(object sender, LLCommunicatorEventArgs args) {
            if (communicatorEvent != null) {
                EventUtil.FireAndForget(communicatorEvent, new object[] { sender, args });
            }
        }

        /// <summary>
        /// Keep-alive is cleared first so a disconnect event during shutdown does not start the
        /// reconnect timer. After the stop signal the worker gets 1 s to finish before it is
        /// aborted. The radio is then disposed under the write lock, so no reader holding the read
        /// lock sees it mid-disposal, and isOpen is cleared even when a step throws.
        /// </summary>
        public void Close() {
            try {
                isConnectionKeepAlive = false;
                Signal(SignalStop);
                Thread worker = workerThread;
                if (worker != null) {
                    if (!worker.Join(1000)) {
                        workerThread.Abort();
                    }
                    workerThread = null;
                }
                radioLock.EnterWriteLock();
                try {
                    if (radio != null) {
                        BlueRadioProc.DisposeInstance();
                        radio = null;
                    }
                } finally {
                    radioLock.ExitWriteLock();
                }
            } catch (Exception) {
            } finally {
                isOpen = false;
            }
        }

        /// <summary>
        /// Unknown devices are added first so the address overload accepts them; if the address is
        /// already known, the stored identifier, not connectTo, becomes the target. A null argument
        /// is swallowed.
        /// </summary>
        public void Connect(IDeviceIdentifier connectTo) {
            try {
                if (!discoveredDevices.ContainsKey(connectTo.Address)) {
                    discoveredDevices.GetOrAdd(connectTo.Address, connectTo);
                }
                Connect(connectTo.Address);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Only addresses in discoveredDevices are accepted; an unknown one throws and is
        /// swallowed, so nothing happens and no event is raised. The radio call itself happens
        /// later on the worker thread.
        /// </summary>
        public void Connect(BluetoothAddress connectTo) {
            try {
                if (!discoveredDevices.ContainsKey(connectTo)) {
                    throw new InvalidOperationException();
                }
                ConnectedTo = discoveredDevices[connectTo];
                if (ConnectedTo != null) {
                    Signal(SignalConnect);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Signals the worker, which rearms the scan timer and asks the radio to disconnect.
        /// </summary>
        public void Disconnect() {
            Signal(SignalDisconnect);
        }

        public void StartScan() {
            try {
                if (isAutoScanEnabled) {
                    Signal(SignalScan);
                }
            } catch (Exception) {
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                Cleanup();
            }
        }

        /// <summary>
        /// isDisposed only keeps Close from running twice through Dispose; Close can still be
        /// called directly afterwards.
        /// </summary>
        private void Cleanup() {
            if (!isDisposed) {
                Close();
            }
            isDisposed = true;
        }

        /// <summary>
        /// Runs on restoreThread after a critical radio error. Settings, the connect target,
        /// handlers and the transmit queue are read from the old instance, and a new protocol is
        /// built from the old one. The old instance is disposed, which stops its worker and radio,
        /// before the replacement is created and given those values. The attempt count, reconnect
        /// timer and discovered devices are not carried over, so Connect by address needs a fresh
        /// scan or Connect(IDeviceIdentifier) first. Open runs after the write lock is released, so
        /// Instance readers are not blocked while it opens.
        /// </summary>
        private static void RestoreInstance() {
            instanceLock.EnterUpgradeableReadLock();
            try {
                if (instance != null) {
                    bool keepAlive = instance.isConnectionKeepAlive;
                    bool autoScan = instance.isAutoScanEnabled;
                    IDeviceIdentifier target = instance.connectedTo;
                    int maxAttempts = instance.keepAliveMaxAttempts;
                    EventHandler<LLCommunicatorEventArgs> handlers = instance.communicatorEvent;
                    Queue<byte[]> queue = instance.transmitQueue;
                    Protocol restoredProtocol = new NorraVioProtocol(instance.protocol);
                    instanceLock.EnterWriteLock();
                    try {
                        IDisposable disposable = instance;
                        if (disposable != null) {
                            disposable.Dispose();
                        }
                        instance = new LLCommunicator(restoredProtocol);
                        instance.isConnectionKeepAlive = keepAlive;
                        instance.isAutoScanEnabled = autoScan;
                        instance.connectedTo = target;
                        instance.keepAliveMaxAttempts = maxAttempts;
                        instance.communicatorEvent = handlers;
                        instance.transmitQueue = queue;
                    } finally {
                        instanceLock.ExitWriteLock();
                    }
                    instance.Open();
                }
            } finally {
                instanceLock.ExitUpgradeableReadLock();
            }
        }

        private void OnBlueRadioEvent(object sender, BlueRadioProc.BRPEventArgs args) {
            switch (args.Type) {
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.CriticalError:
                // The restore is started in finally so it begins even if raising the event throws;
                // the IsAlive check keeps a second restore from starting while one runs.
                try {
                    raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.CriticalError));
                } finally {
                    if (!restoreThread.IsAlive) {
                        restoreThread = new Thread(new ThreadStart(RestoreInstance));
                        restoreThread.Name = "LL-Restore-" + restoreThread.GetHashCode();
                        restoreThread.Start();
                    }
                }
                break;
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.Connect:
                isConnecting = false;
                isDisconnecting = false;
                raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.Connected));
                break;
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.Disconnect:
                isConnecting = false;
                isDisconnecting = false;
                // A stop that found the radio connected only asked it to disconnect; signalling
                // stop again lets the worker find it disconnected and end its loop.
                if (isStopping) {
                    Signal(SignalStop);
                } else {
                    if (isConnectionKeepAlive) {
                        // With keep-alive on but no target there is nothing to reconnect to, so
                        // the disconnect is reported at once.
                        if (ConnectedTo == null) {
                            raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.Disconnected));
                            break;
                        }
                        try {
                            dataLock.EnterWriteLock();
                            try {
                                // Creates only one reconnect timer, which fires every 1.5 s until
                                // OnReconnectTimer disposes it. The auto-scan setting is saved only
                                // here, so a further disconnect during reconnection keeps it.
                                if (reconnectTimer == null) {
                                    autoScanBeforeReconnect = isAutoScanEnabled;
                                    reconnectTimer = new Timer(new TimerCallback(OnReconnectTimer), null, 1500, 1500);
                                }
                            } finally {
                                dataLock.ExitWriteLock();
                            }
                        } catch (Exception) {
                        } finally {
                            // Cleared in finally so scans stay off during reconnection even if the
                            // lock fails; no Disconnected event is raised on this path, because
                            // OnReconnectTimer reports one only after giving up.
                            isAutoScanEnabled = false;
                        }
                        break;
                    }
                    raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.Disconnected));
                }
                break;
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.Status:
                // A radio status event carries no detail and is reported as Status.None.
                raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.None));
                break;
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.DataReceived:
                raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(args.Received));
                break;
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.DeviceScanned:
                OnDeviceScanned(args.ScanData);
                break;
            case BlueRadioProc.BRPEventArgs.EventTypeEnum.ScanComplete:
                raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.ScanComplete));
                break;
            }
        }

        /// <summary>
        /// Invalid addresses are ignored. A repeated address overwrites the stored identifier and
        /// raises DeviceFound again, so subscribers may see one device many times.
        /// </summary>
        private void OnDeviceScanned(DeviceDiscovery discovery) {
            try {
                if (discovery.Address.IsValid) {
                    discoveredDevices[discovery.Address] = new DeviceIdentifier(discovery.SerialNumber, discovery.Address, discovery.DeviceType);
                    raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(discovery, LLCommunicatorEventArgs.Status.DeviceFound));
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// WaitAny throws ArgumentNullException when signals is null; the loop then runs the stop
        /// case once and ends.
        /// </summary>
        private void WorkerLoop() {
            Timer scanTimer = null;
            bool running = true;
            int signaled = 0;
            try {
                // First scan after 1 s, then every ScanInterval.
                scanTimer = new Timer(new TimerCallback(OnScanTimer), null, TimeSpan.FromSeconds(1d), ScanInterval);
                do {
                    try {
                        signaled = WaitHandle.WaitAny(signals);
                    } catch (ArgumentNullException) {
                        signaled = 0;
                        running = false;
                    }
                    switch (signaled) {
                    case (int)SignalStop:
                        // The stop event is a ManualResetEvent and stays set until reset; left
                        // set, every later WaitAny would report it ahead of any other slot.
                        signalLock.EnterReadLock();
                        try {
                            WaitHandle[] handles = signals;
                            if (handles != null && handles[SignalStop] != null) {
                                ((ManualResetEvent)handles[SignalStop]).Reset();
                            }
                        } finally {
                            signalLock.ExitReadLock();
                        }
                        scanTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        // Trace with a connected radio: the first stop sets isStopping, asks the
                        // radio to disconnect and keeps looping; the Disconnect event then signals
                        // stop again, IsConnected is now false and the loop ends. isStopping stays
                        // true afterwards.
                        if (IsConnected && !isStopping) {
                            isDisconnecting = true;
                            isStopping = true;
                            isConnecting = false;
                            radioLock.EnterWriteLock();
                            try {
                                radio.Disconnect();
                            } finally {
                                radioLock.ExitWriteLock();
                            }
                            break;
                        }
                        running = false;
                        break;
                    case (int)SignalScan:
                        bool hasRadio = false;
                        bool isScanning = false;
                        bool isRadioConnected = false;
                        radioLock.EnterReadLock();
                        try {
                            BlueRadioProc current = radio;
                            hasRadio = current != null;
                            if (hasRadio) {
                                isScanning = current.IsScanning;
                                isRadioConnected = radio.IsConnected;
                            }
                        } finally {
                            radioLock.ExitReadLock();
                        }
                        // No scan starts while connecting or connected. If a scan is already
                        // running it is cancelled and StartScan signals again, so the next pass
                        // starts a fresh scan when auto-scan is still on.
                        if (hasRadio) {
                            if (!isScanning) {
                                if (!isConnecting && !isRadioConnected) {
                                    radioLock.EnterWriteLock();
                                    try {
                                        radio.StartScan();
                                    } finally {
                                        radioLock.ExitWriteLock();
                                    }
                                    raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.ScanStart));
                                }
                            } else {
                                radioLock.EnterWriteLock();
                                try {
                                    radio.CancelScan();
                                } finally {
                                    radioLock.ExitWriteLock();
                                }
                                StartScan();
                            }
                        }
                        break;
                    case (int)SignalTransmit:
                        // Each signal sends at most one queued item; QueueTransmit releases the
                        // semaphore once per call, so signals and items pair up, and a signal that
                        // finds the queue empty does nothing.
                        try {
                            byte[] data = null;
                            dataLock.EnterWriteLock();
                            try {
                                Queue<byte[]> queue = transmitQueue;
                                if (queue != null && queue.Count > 0) {
                                    data = transmitQueue.Dequeue();
                                }
                            } finally {
                                dataLock.ExitWriteLock();
                            }
                            if (data != null) {
                                Transmit(data);
                            }
                        } catch (Exception) {
                        }
                        break;
                    case (int)SignalConnect:
                        // isConnecting is set before the connect call, and even if that call
                        // fails, so the Connect or Disconnect radio event that clears it cannot
                        // come first.
                        isConnecting = true;
                        isDisconnecting = false;
                        try {
                            IDeviceIdentifier target = ConnectedTo;
                            radioLock.EnterWriteLock();
                            try {
                                BlueRadioProc current = radio;
                                if (current != null && target != null) {
                                    // The radio is told to disconnect first when it is scanning or
                                    // already connected.
                                    if (current.IsScanning || radio.IsConnected) {
                                        radio.Disconnect();
                                    }
                                    radio.Connect(target.Address);
                                }
                            } finally {
                                radioLock.ExitWriteLock();
                            }
                        } catch (Exception) {
                        } finally {
                            // Connecting is reported from finally, so it is raised even when there
                            // was no radio or target or the connect call threw.
                            raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.Connecting));
                        }
                        break;
                    case (int)SignalDisconnect:
                        // Set before the disconnect call, for the same reason as isConnecting.
                        isDisconnecting = true;
                        isConnecting = false;
                        try {
                            // The stop case halts the scan timer; rearming it here (1 s, then
                            // every ScanInterval) resumes periodic scans once the link is dropped.
                            scanTimer.Change(TimeSpan.FromSeconds(1d), ScanInterval);
                            radioLock.EnterWriteLock();
                            try {
                                BlueRadioProc current = radio;
                                if (current != null) {
                                    current.Disconnect();
                                }
                            } finally {
                                radioLock.ExitWriteLock();
                            }
                        } catch (Exception) {
                        } finally {
                            raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.Disconnecting));
                        }
                        break;
                    // Any other index ends the loop.
                    default:
                        running = false;
                        break;
                    }
                } while (running);
            } catch (ThreadAbortException) {
            } catch (Exception) {
            } finally {
                // The scan timer is stopped and disposed on every exit, including an abort.
                if (scanTimer != null) {
                    scanTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    scanTimer.Dispose();
                }
            }
        }

        /// <summary>
        /// Goes through StartScan, so timer ticks are ignored while auto-scan is off.
        /// </summary>
        private void OnScanTimer(object state) {
            StartScan();
        }

        /// <summary>
        /// Runs on a timer thread every 1.5 s. Each tick counts one attempt. Once attempts exceed
        /// the maximum, or the radio is connected again or closed, it restores auto-scan, resets
        /// the count and disposes the timer.
        /// </summary>
        private void OnReconnectTimer(object state) {
            // Count and maximum are read once per tick. Example with a maximum of 3: ticks 1 to 3
            // store the count, signal a connect and raise a progress event with (count, 3); tick 4
            // gets 4, which exceeds 3, so it raises Disconnected and falls through to the cleanup.
            // A maximum of 0 gives up on the first tick.
            int attempts = keepAliveAttempts;
            int maxAttempts = keepAliveMaxAttempts;
            try {
                if (radioLock == null || dataLock == null) {
                    return;
                }
                bool isRadioConnected;
                radioLock.EnterReadLock();
                try {
                    // A closed communicator has no radio, so reconnection ends as below.
                    isRadioConnected = radio == null || radio.IsConnected;
                } finally {
                    radioLock.ExitReadLock();
                }
                if (!isRadioConnected) {
                    attempts = attempts + 1;
                    if (attempts > maxAttempts) {
                        raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(LLCommunicatorEventArgs.Status.Disconnected));
                    } else {
                        keepAliveAttempts = attempts;
                        if (ConnectedTo != null) {
                            Signal(SignalConnect);
                        }
                        raise_OnLLCommunicatorEvent(this, new LLCommunicatorEventArgs(attempts, maxAttempts));
                        return;
                    }
                }
                // The timer is disposed under dataLock, the same lock the Disconnect event holds
                // while creating it, so a new timer is created only after this one is cleared.
                isAutoScanEnabled = autoScanBeforeReconnect;
                keepAliveAttempts = 0;
                try {
                    dataLock.EnterWriteLock();
                    try {
                        Timer timer = reconnectTimer;
                        if (timer != null) {
                            timer.Change(Timeout.Infinite, Timeout.Infinite);
                            reconnectTimer.Dispose();
                            reconnectTimer = null;
                        }
                    } finally {
                        dataLock.ExitWriteLock();
                    }
                } catch (Exception) {
                }
            } catch (Exception) {
            }
        }

        private void RequestStop() {
            Signal(SignalStop);
        }

        /// <summary>
        /// Unlike Connect, this reuses the stored target and does nothing when none is set.
        /// </summary>
        private void RequestConnect() {
            if (ConnectedTo != null) {
                Signal(SignalConnect);
            }
        }

        /// <summary>
        /// The transmit queue is a plain Queue shared with the worker thread, so it is only touched
        /// under dataLock. The signal is sent even for null data; the worker then sends an earlier
        /// queued item or finds the queue empty.
        /// </summary>
        private void QueueTransmit(byte[] data) {
            try {
                if (data != null) {
                    dataLock.EnterWriteLock();
                    try {
                        Queue<byte[]> queue = transmitQueue;
                        if (queue != null) {
                            queue.Enqueue(data);
                        }
                    } finally {
                        dataLock.ExitWriteLock();
                    }
                }
                Signal(SignalTransmit);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Sets the Stop event (slot 0), or releases the semaphore for any other slot.
        /// </summary>
        private void Signal(uint signal) {
            try {
                signalLock.EnterReadLock();
                try {
                    WaitHandle[] handles = signals;
                    // A null array or a slot number of SignalCount or more is ignored. If a
                    // semaphore is already at its maximum count, Release throws
                    // SemaphoreFullException, which is caught here, so that request is lost.
                    if (handles != null && signal < SignalCount) {
                        WaitHandle handle = handles[(int)signal];
                        if (handle != null) {
                            if (signal == SignalStop) {
                                (handle as ManualResetEvent).Set();
                            } else {
                                (handle as Semaphore).Release();
                            }
                        }
                    }
                } finally {
                    signalLock.ExitReadLock();
                }
            } catch (Exception) {
            }
        }
    }
}
