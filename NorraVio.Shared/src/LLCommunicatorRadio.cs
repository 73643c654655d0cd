using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NorraVio.Utility;

namespace NorraVio.Shared {
    public partial class LLCommunicator {
        /// <summary>
        /// Opens the radio and starts the worker. Does nothing when already open.
        /// </summary>
        public void Open() {
            if (isOpen) {
                return;
            }
            signalLock.EnterWriteLock();
            try {
                signals = new WaitHandle[SignalCount];
                signals[SignalStop] = new ManualResetEvent(false);
                for (uint signal = SignalStop + 1; signal < SignalCount; ++signal) {
                    signals[signal] = new Semaphore(0, int.MaxValue);
                }
            } finally {
                signalLock.ExitWriteLock();
            }
            isStopping = false;
            radioLock.EnterWriteLock();
            try {
                radio = BlueRadioProc.GetInstance(protocol, serialNumber);
                radio.OnBRPEvent += OnBlueRadioEvent;
            } finally {
                radioLock.ExitWriteLock();
            }
            // Removed first, so that opening again after Close does not queue each packet twice.
            unsafe {
                protocol.OnSend -= OnProtocolSend;
                protocol.OnSend += OnProtocolSend;
            }
            workerThread = new Thread(new ThreadStart(WorkerLoop));
            workerThread.Name = "LL-Worker-" + workerThread.GetHashCode();
            workerThread.IsBackground = true;
            workerThread.Start();
            isOpen = true;
        }

        /// <summary>
        /// The packet is valid only during the call, so it is copied before it is queued.
        /// </summary>
        private unsafe void OnProtocolSend(byte* toSend, uint len) {
            byte[] data = new byte[len];
            Marshal.Copy(new IntPtr(toSend), data, 0, data.Length);
            QueueTransmit(data);
        }

        private unsafe void Transmit(byte[] data) {
            radioLock.EnterWriteLock();
            try {
                BlueRadioProc current = radio;
                if (current != null) {
                    fixed (byte* bytes = data) {
                        current.SendData(bytes, (uint)data.Length);
                    }
                }
            } finally {
                radioLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// A scan line is "address,advertising data" in ASCII hex. Data that starts with
        /// ScanDataPrefix carries the device type (2 characters) and then the serial number. A line
        /// without it is dropped while NorraVio data is required; any line that does not parse is
        /// dropped.
        /// </summary>
        private void OnDeviceScanned(byte[] scanData) {
            try {
                string[] fields = Encoding.ASCII.GetString(scanData).Split(FieldSeparatorChars);
                DeviceDiscovery discovery = new DeviceDiscovery();
                discovery.Address.Address = fields[0];
                string advertised = fields.Length > 1 ? fields[1] : string.Empty;
                if (advertised.StartsWith(ScanDataPrefix, StringComparison.Ordinal)) {
                    discovery.DeviceType = LLDeviceType.ParseType(advertised.Substring(ScanDataPrefix.Length, 2));
                    discovery.SerialNumber = advertised.Substring(ScanDataPrefix.Length + 2);
                    discovery.CreatedWithNorraVioData = true;
                } else if (isNorraVioDataRequiredInScan) {
                    return;
                }
                OnDeviceScanned(discovery);
            } catch (Exception) {
            }
        }
    }
}
