/*
 * Carries one LLCommunicator event: a Status plus, depending on the constructor used, the received
 * bytes, a device discovery, or a reconnection attempt count.
 */
using System;
using NorraVio.Utility;

namespace NorraVio.Shared {
    /// <summary>
    /// Event data for LLCommunicator. Each constructor sets Type and what that type carries; the
    /// other properties stay null or 0.
    /// </summary>
    public class LLCommunicatorEventArgs : EventArgs {
        public enum Status {
            None,
            ScanStart,
            ScanComplete,
            DeviceFound,
            Connecting,
            Connected,
            Disconnecting,
            Disconnected,
            CriticalError,
            DataReceived,
            ReconnectAttempt
        }

        public LLCommunicatorEventArgs(Status type) {
            Type = type;
        }

        /// <summary>
        /// Always DataReceived; the array is stored as given.
        /// </summary>
        public LLCommunicatorEventArgs(byte[] received) : this(Status.DataReceived) {
            Received = received;
        }

        /// <summary>
        /// The caller chooses the type, such as DeviceFound, for events about a device.
        /// </summary>
        public LLCommunicatorEventArgs(DeviceDiscovery discovery, Status type) : this(type) {
            Discovery = discovery;
        }

        /// <summary>
        /// RadioTests expects attempt 1 of 10 for the first reconnection under the default limit.
        /// </summary>
        public LLCommunicatorEventArgs(int attempt, int maxAttempts) : this(Status.ReconnectAttempt) {
            Attempt = attempt;
            MaxAttempts = maxAttempts;
        }

        public Status Type { get; private set; }

        public byte[] Received { get; private set; }

        public DeviceDiscovery Discovery { get; private set; }

        public int Attempt { get; private set; }

        public int MaxAttempts { get; private set; }
    }
}
