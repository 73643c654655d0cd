/*
 * Drives LLCommunicator and BlueRadioProc against the driver library. The constructor sets that
 * library's devices through BLUERADIO_DEVICES before each test. xUnit builds a new instance per
 * test, so each test starts with an empty event list, and Dispose restores the communicator's
 * settings, closes it and drops the driver instance. Record collects every LLCommunicator event
 * under a lock, and Next waits for the first one that matches, so tests can wait on events raised
 * on other threads. Several tests call BlueRadioProc's static callbacks directly to play the
 * driver's part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorraVio.Shared;
using NorraVio.Utility;
using Xunit;

namespace NorraVio.Tests
{
    /// <summary>
    /// LLCommunicator and BlueRadioProc over the BlueRadioProc stand-in. They are singletons, so
    /// these tests share one class and run one at a time.
    /// </summary>
    public class RadioTests : IDisposable
    {
        /// <summary>
        /// Listed with NorraVio advertising data; the scan test expects serial 123456789 and type
        /// LLDT_G2_FOB for it.
        /// </summary>
        private const string Fob = "001A7DDA7113";
        /// <summary>
        /// Listed with advertising data that the scan test expects not to count as NorraVio data.
        /// </summary>
        private const string Plain = "001A7DDA7114";
        /// <summary>
        /// Not in the device list, so connecting to it is expected to end in Disconnected.
        /// </summary>
        private const string OutOfRange = "001A7DDA7199";
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Shared between Record, on whichever thread raises the event, and Next; both lock the
        /// list itself.
        /// </summary>
        private readonly List<LLCommunicatorEventArgs> events = new List<LLCommunicatorEventArgs>();

        public RadioTests()
        {
            // Entries are separated by ';' and each is "address,advertising data". The third
            // entry's address is not hex, and the scan test expects it never to be reported as
            // found.
            Environment.SetEnvironmentVariable("BLUERADIO_DEVICES",
                Fob + ",1AFF8500FF02123456789;" + Plain + ",0201060303AAFE;00ZZ7DDA7115,1AFF8500FF03123456780");
            // Subscribed on whichever instance is current when the test starts.
            LLCommunicator.Instance.OnLLCommunicatorEvent += Record;
        }

        public void Dispose()
        {
            LLCommunicator communicator = LLCommunicator.Instance;
            communicator.OnLLCommunicatorEvent -= Record;
            // Restores the defaults the other tests assume, including the limit of 10 that the
            // keep-alive test reads back.
            communicator.IsNorraVioDataRequiredInScan = true;
            communicator.IsConnectionKeepAlive = false;
            communicator.ConnectionKeepAliveMaxAttempts = 10;
            // Close runs before DisposeInstance so the communicator releases the radio first.
            // DisposeInstance leaves proc null for the next test's GetInstance.
            communicator.Close();
            BlueRadioProc.DisposeInstance();
        }

        private void Record(object sender, LLCommunicatorEventArgs args)
        {
            lock (events)
            {
                events.Add(args);
                // Wakes every Next call waiting on the list.
                Monitor.PulseAll(events);
            }
        }

        /// <summary>
        /// Takes the first recorded event that matches; handlers run on the thread pool, so events
        /// raised close together may arrive in either order.
        /// </summary>
        private LLCommunicatorEventArgs Next(LLCommunicatorEventArgs.Status type, Func<LLCommunicatorEventArgs, bool> matches = null, TimeSpan? wait = null)
        {
            DateTime until = DateTime.UtcNow + (wait ?? Wait);
            lock (events)
            {
                while (true)
                {
                    // The earliest match is taken and removed, so no event is returned twice;
                    // events that do not match stay for later calls.
                    LLCommunicatorEventArgs found = events.FirstOrDefault(e => e.Type == type && (matches == null || matches(e)));
                    if (found != null)
                    {
                        events.Remove(found);
                        return found;
                    }
                    TimeSpan left = until - DateTime.UtcNow;
                    // Monitor.Wait releases the lock while waiting and returns false on timeout. A
                    // wake for a non-matching event just loops and rechecks with the time left.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(events, left))
                    {
                        return null;
                    }
                }
            }
        }

        private static bool IsFound(LLCommunicatorEventArgs args, string address)
        {
            // Relies on the address printing as the same 12 hex characters as the constants.
            return args.Discovery.Address.ToString() == address;
        }

        private LLCommunicator OpenAndConnect()
        {
            LLCommunicator communicator = LLCommunicator.Instance;
            communicator.Open();
            // Waits until the scan started by Open has found Fob before connecting.
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.DeviceFound, e => IsFound(e, Fob)));
            communicator.Connect(new BluetoothAddress(Fob));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connecting));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connected));
            return communicator;
        }

        private static unsafe HConn Handle()
        {
            // A zeroed struct, so the zeros after the passkey "42" terminate it.
            HConn handle = new HConn();
            byte[] address = new BluetoothAddress(Fob).Raw;
            // The fixed buffers of a local struct can be indexed directly, one byte at a time.
            for (int i = 0; i < 6; i++)
            {
                handle.Address[i] = address[i];
            }
            handle.Passkey[0] = (sbyte)'4';
            handle.Passkey[1] = (sbyte)'2';
            handle.Status = (ushort)ConnHandleStatus.BR_CH_STS_DATA_MODE;
            handle.Flags = (ushort)ConnHandleFlags.BR_CH_FLG_TYPE_BLE;
            return handle;
        }

        [Fact]
        public unsafe void DriverCallbacksBecomeTheirEvents()
        {
            // The static callbacks reach this instance through BlueRadioProc.proc.
            BlueRadioProc radio = BlueRadioProc.GetInstance(new NorraVioProtocol(), string.Empty);
            var raised = new List<BlueRadioProc.BRPEventArgs>();
            radio.OnBRPEvent += (sender, args) => raised.Add(args);
            HConn handle = Handle();
            // Differs from Fob, so the pair request's sender can be told apart from the handle's
            // address.
            byte[] from = { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x20 };
            // Zero-terminated, since the passkey argument is read as C text.
            byte[] passkey = { (byte)'1', (byte)'2', (byte)'3', 0 };

            Assert.True(radio.IsReady);
            Assert.Equal("1.0.0", radio.FirmwareVersion);

            // Handlers run inside each callback, so the list is in call order as soon as the calls
            // return.
            BlueRadioProc.ErrorCriticalCallback((ushort)CriticalErrorReason.BR_CEEVT_RADIO_HW_ERR);
            fixed (byte* address = from)
            {
                BlueRadioProc.DevicePairRequestCallback(&handle, 0x0009, address);
            }
            // DeviceUnpair raises Paired, and its reason is read back as PairedStatus.
            BlueRadioProc.DeviceUnpairCallback(&handle, 0x0007);
            BlueRadioProc.DevicePairFailCallback(&handle, (ushort)PairFailedReason.BR_PFEVT_INVALID_KEY);
            BlueRadioProc.PasskeyRequestCallback(&handle);
            fixed (byte* text = passkey)
            {
                BlueRadioProc.PasskeyDisplayCallback(&handle, (sbyte*)text);
            }
            BlueRadioProc.StatusCallback(&handle, (ushort)ConnHandleStatus.BR_CH_STS_AUTH_REQ);
            BlueRadioProc.ConnParamUpdatedCallback(&handle);

            Assert.Equal(new[]
            {
                BlueRadioProc.BRPEventArgs.EventTypeEnum.CriticalError,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.PairingRequest,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.Paired,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.PairFailed,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.PasskeyRequest,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.PasskeyDisplay,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.Status,
                BlueRadioProc.BRPEventArgs.EventTypeEnum.ConnectionParamsUpdated,
            }, raised.Select(e => e.Type).ToArray());
            Assert.Equal(CriticalErrorReason.BR_CEEVT_RADIO_HW_ERR, raised[0].ErrorCause);
            // The connection comes from the handle and the requester from the address argument.
            Assert.Equal(ConnHandleFlags.BR_CH_FLG_PAIR_TYPE_BLE, raised[1].PairRequestType);
            Assert.Equal(new BluetoothAddress(from), raised[1].PairRequestFrom);
            Assert.Equal(new BluetoothAddress(Fob), raised[1].Connection.Address);
            Assert.Equal(ConnHandleFlags.BR_CH_FLG_PAIR_STS_MSK, raised[2].PairedStatus);
            Assert.Equal(PairFailedReason.BR_PFEVT_INVALID_KEY, raised[3].PairFailedCause);
            // "42" comes from the handle's passkey and "123" from the PasskeyDisplay argument.
            Assert.Equal("42", raised[4].Connection.Passkey);
            Assert.Equal("123", raised[5].Passkey);
            Assert.Equal(ConnHandleStatus.BR_CH_STS_AUTH_REQ, raised[6].Status);
            Assert.Equal(ConnHandleFlags.BR_CH_FLG_TYPE_BLE, raised[7].Connection.Flags);
        }

        [Fact]
        public unsafe void ReceiveCallbackAnswersTheDriverWithTheParseResult()
        {
            var protocol = new NorraVioProtocol();
            BlueRadioProc radio = BlueRadioProc.GetInstance(protocol, string.Empty);
            var received = new List<byte[]>();
            radio.OnBRPEvent += (sender, args) => received.Add(args.Received);
            byte[] packet = ProtocolTests.Send(protocol, ProtocolTests.Command());
            byte[] unknown = (byte[])packet.Clone();
            unknown[0] = (byte)LLOpCode.LLOP_DEV_VER_REQ;
            byte[] corrupt = (byte[])packet.Clone();
            // Flips a bit in the second payload byte, past the 4-byte header, so only the CRC
            // check fails.
            corrupt[5] ^= 0x01;

            Func<byte[], uint, byte> receive = (bytes, length) =>
            {
                fixed (byte* data = bytes)
                {
                    // The callback may rewrite length through the pointer, as the protocol does on
                    // Full.
                    return BlueRadioProc.ReceiveCallback(data, &length);
                }
            };

            // The inputs mirror the ProtocolTests cases: a whole packet, an unknown opcode, 6 of
            // 12 bytes, and a corrupt CRC. Each case gets its own result byte.
            Assert.Equal(0x02, receive(packet, (uint)packet.Length));
            Assert.Equal(0x04, receive(unknown, (uint)unknown.Length));
            Assert.Equal(0x00, receive(packet, 6));
            Assert.Equal(0x06, receive(corrupt, (uint)corrupt.Length));
            // The first raised event carries a copy of the whole packet.
            Assert.Equal(packet, received[0]);
        }

        [Fact]
        public void ScanFindsNorraVioDevicesAndOthersOnlyWhenAllowed()
        {
            LLCommunicator communicator = LLCommunicator.Instance;
            // Open starts a scan by itself, so ScanStart is expected without any call to
            // StartScan.
            communicator.Open();

            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.ScanStart));
            LLCommunicatorEventArgs fob = Next(LLCommunicatorEventArgs.Status.DeviceFound, e => IsFound(e, Fob));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.ScanComplete));
            Assert.Equal("123456789", fob.Discovery.SerialNumber);
            Assert.Equal(LLDeviceTypeEnum.LLDT_G2_FOB, fob.Discovery.DeviceType);
            Assert.True(fob.Discovery.CreatedWithNorraVioData);
            // A short wait shows that neither Plain nor the bad entry was reported while NorraVio
            // data is required.
            Assert.Null(Next(LLCommunicatorEventArgs.Status.DeviceFound, null, TimeSpan.FromMilliseconds(300)));

            // With the filter off, Plain is reported without NorraVio data and Fob is found again;
            // the bad entry still is not.
            communicator.IsNorraVioDataRequiredInScan = false;
            communicator.StartScan();
            LLCommunicatorEventArgs plain = Next(LLCommunicatorEventArgs.Status.DeviceFound, e => IsFound(e, Plain));
            Assert.NotNull(plain);
            Assert.False(plain.Discovery.CreatedWithNorraVioData);
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.ScanComplete));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.DeviceFound, e => IsFound(e, Fob)));
            Assert.Null(Next(LLCommunicatorEventArgs.Status.DeviceFound, null, TimeSpan.FromMilliseconds(300)));
        }

        [Fact]
        public void ConnectsByIdentifierAndByAddress()
        {
            LLCommunicator communicator = LLCommunicator.Instance;
            communicator.Open();
            // ConnectedTo is later expected to equal this value.
            var fob = new DeviceIdentifier("123456789", new BluetoothAddress(Fob), LLDeviceTypeEnum.LLDT_G2_FOB);

            // The address has no device: a Connecting event is expected, then Disconnected instead
            // of Connected.
            communicator.Connect(new DeviceIdentifier("000000001", new BluetoothAddress(OutOfRange), LLDeviceTypeEnum.LLDT_G2_FOB));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connecting));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Disconnected));
            Assert.False(communicator.IsConnected);

            communicator.Connect(fob);
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connecting));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connected));
            Assert.True(communicator.IsConnected);
            Assert.False(communicator.IsConnecting);
            Assert.Equal(fob, communicator.ConnectedTo);

            // Connecting again to the connected device goes through Connecting and Connected once
            // more.
            communicator.Connect(new BluetoothAddress(Fob));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connecting));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connected));

            // An address not in the list, asked for while connected. No Connecting event may come
            // within 300 ms, and the existing connection must be kept.
            communicator.Connect(new BluetoothAddress("0000000000AA"));
            Assert.Null(Next(LLCommunicatorEventArgs.Status.Connecting, null, TimeSpan.FromMilliseconds(300)));
            Assert.Equal(fob, communicator.ConnectedTo);
        }

        [Fact]
        public void APacketSentThroughTheProtocolComesBackFromTheDevice()
        {
            LLCommunicator communicator = OpenAndConnect();
            var received = new List<VSCmdReq>();
            var sent = new List<VSCmdReq>();
            // One signal comes from the receive handler and one from the sent handler, which may
            // run on different threads.
            var done = new CountdownEvent(2);
            Protocol.ReceivePacketHandler<VSCmdReq> onReceive = packet => { received.Add(packet); done.Signal(); };
            Protocol.SentPacketHandler<VSCmdReq> onSent = packet => { sent.Add(packet); done.Signal(); };
            communicator.ProtocolInUse.RegisterReceivePacketEvent(onReceive);
            communicator.ProtocolInUse.RegisterSentPacketEvent(onSent);
            try
            {
                // Goes out through OnSend, the communicator's queue and the driver, and comes back
                // from the device as received data.
                communicator.ProtocolInUse.SendPacket(ProtocolTests.Command());

                Assert.True(done.Wait(Wait));
                Assert.Equal(ProtocolTests.Command(), received.Single());
                Assert.Equal(ProtocolTests.Command(), sent.Single());
                // 12 bytes: the whole VSCmdReq packet, header included.
                Assert.Equal(12, Next(LLCommunicatorEventArgs.Status.DataReceived).Received.Length);
            }
            finally
            {
                // ProtocolInUse outlives this test, so the handlers are removed whatever happens.
                communicator.ProtocolInUse.UnregisterReceivePacketEvent(onReceive);
                communicator.ProtocolInUse.UnregisterSentPacketEvent(onSent);
            }
        }

        [Fact]
        public void DisconnectReportsDisconnectingThenDisconnected()
        {
            LLCommunicator communicator = OpenAndConnect();

            communicator.Disconnect();

            // Next matches by type, so the two events are found in either order; both flags must
            // be clear afterwards.
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Disconnecting));
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Disconnected));
            Assert.False(communicator.IsConnected);
            Assert.False(communicator.IsDisconnecting);
        }

        [Fact]
        public unsafe void KeepAliveReconnectsAfterARemoteDisconnectUntilItsLimit()
        {
            LLCommunicator communicator = OpenAndConnect();
            // The handle is then passed to DisconnectCallback as the driver would pass it.
            communicator.IsConnectionKeepAlive = true;
            HConn handle = Handle();

            // The second disconnect comes during reconnection; auto-scan is still restored after.
            BlueRadioProc.DisconnectCallback(&handle, (ushort)DisconnectReason.BR_DCEVT_REMOTE);
            BlueRadioProc.DisconnectCallback(&handle, (ushort)DisconnectReason.BR_DCEVT_REMOTE);
            LLCommunicatorEventArgs attempt = Next(LLCommunicatorEventArgs.Status.ReconnectAttempt);
            Assert.Equal(1, attempt.Attempt);
            // 10 is the limit Dispose restores.
            Assert.Equal(10, attempt.MaxAttempts);
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Connected));
            Assert.True(communicator.IsConnected);
            // Remote disconnects under keep-alive are not reported as Disconnected.
            Assert.Null(Next(LLCommunicatorEventArgs.Status.Disconnected, null, TimeSpan.FromMilliseconds(300)));

            // Leaves time for the reconnection to finish before auto-scan is checked.
            Thread.Sleep(2000);
            Assert.True(communicator.IsAutoScanEnabled);
            // With a limit of 0, the next remote disconnect is reported and no attempt is made.
            communicator.ConnectionKeepAliveMaxAttempts = 0;
            BlueRadioProc.DisconnectCallback(&handle, (ushort)DisconnectReason.BR_DCEVT_REMOTE);
            Assert.NotNull(Next(LLCommunicatorEventArgs.Status.Disconnected));
            Assert.Null(Next(LLCommunicatorEventArgs.Status.ReconnectAttempt, null, TimeSpan.FromMilliseconds(300)));
            Assert.False(communicator.IsConnected);
        }

        [Fact]
        public void ACriticalErrorRestoresANewOpenCommunicator()
        {
            // Kept so it can be compared with the instance that replaces it.
            LLCommunicator failed = LLCommunicator.Instance;
            failed.Open();
            var received = new List<VSCmdReq>();
            var done = new ManualResetEventSlim();
            Protocol.ReceivePacketHandler<VSCmdReq> onReceive = packet => { received.Add(packet); done.Set(); };
            // Registered through the failed communicator's protocol. The handler is still expected
            // to get the packet sent through the restored communicator.
            failed.ProtocolInUse.RegisterReceivePacketEvent(onReceive);
            try
            {
                BlueRadioProc.ErrorCriticalCallback((ushort)CriticalErrorReason.BR_CEEVT_RADIO_HW_ERR);

                Assert.NotNull(Next(LLCommunicatorEventArgs.Status.CriticalError));
                // Waits until a different Instance is open, or until the time runs out.
                Assert.True(SpinWait.SpinUntil(() => LLCommunicator.Instance != failed && LLCommunicator.Instance.IsOpen, Wait));
                Assert.False(failed.IsOpen);
                lock (events)
                {
                    // Drops the failed instance's events, so that OpenAndConnect waits for events
                    // from the restored one.
                    events.Clear();
                }
                LLCommunicator restored = OpenAndConnect();
                restored.ProtocolInUse.SendPacket(ProtocolTests.Command());
                Assert.True(done.Wait(Wait));
                Assert.Equal(ProtocolTests.Command(), received.Single());
            }
            finally
            {
                // Removed through the same protocol object it was registered on.
                failed.ProtocolInUse.UnregisterReceivePacketEvent(onReceive);
            }
        }

        [Fact]
        public void CloseWhileConnectedDisconnectsFirst()
        {
            LLCommunicator communicator = OpenAndConnect();
            var driverEvents = new List<BlueRadioProc.BRPEventArgs.EventTypeEnum>();
            // Subscribed to the driver instance directly, to see the Disconnect it raises during
            // Close.
            BlueRadioProc.proc.OnBRPEvent += (sender, args) => driverEvents.Add(args.Type);

            communicator.Close();

            Assert.Contains(BlueRadioProc.BRPEventArgs.EventTypeEnum.Disconnect, driverEvents);
            Assert.False(communicator.IsOpen);
            Assert.False(communicator.IsConnected);
            // Close is expected to release the driver instance as well.
            Assert.Null(BlueRadioProc.proc);
        }
    }
}
