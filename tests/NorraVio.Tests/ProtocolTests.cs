/*
 * Tests NorraVioProtocol on its own, with no radio. Send captures the bytes that SendPacket hands
 * to OnSend, and Receive pins a byte array and its length before calling ReceivePacket. The tests
 * check the exact packet bytes, each ParseResult case, which registered handlers get the decoded
 * struct, and a few conversion values. RadioTests reuses Command and Send to build the same packet
 * for the driver.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using NorraVio.Shared;
using Xunit;

namespace NorraVio.Tests
{
    public class ProtocolTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Sets every field, so a round trip that loses or moves a field fails the comparison.
        /// </summary>
        internal static VSCmdReq Command()
        {
            var command = new VSCmdReq { myCommand = 1, myVolume_perc = 50 };
            command.myConfig.myProsthetistConfig = new VSProsthetistConfig { mySystemMax = 200, mySystemMin = 0, myUserMax = 200, myUserMin = 10 };
            command.myConfig.myUserConfig = new VSUserConfig { myUSP = 80, myLSP = 40 };
            return command;
        }

        internal static unsafe byte[] Send<P>(Protocol protocol, P payload) where P : struct
        {
            byte[] sent = null;
            // SendPacket raises OnSend before it returns, so sent is set by the time the handler
            // is removed. The bytes are copied because the pointer is valid only during the raise.
            Protocol.SendPacketHandler capture = (data, len) =>
            {
                sent = new byte[len];
                Marshal.Copy(new IntPtr(data), sent, 0, (int)len);
            };
            protocol.OnSend += capture;
            protocol.SendPacket(payload);
            // Removed so that later sends on the same protocol are not captured.
            protocol.OnSend -= capture;
            return sent;
        }

        private static unsafe Protocol.ParseResult Receive(Protocol protocol, byte[] packet, out uint len)
        {
            // len starts as the whole array; on Full, ReceivePacket overwrites it with the
            // packet's length.
            len = (uint)packet.Length;
            // Both are pinned. len is an out parameter, which is a movable variable, so taking its
            // address needs fixed.
            fixed (byte* data = packet)
            fixed (uint* length = &len)
            {
                return protocol.ReceivePacket(data, length);
            }
        }

        [Fact]
        public void ConversionsScaleRawReadings()
        {
            // Each conversion is checked at raw 4095, and temperature at 0 as well.
            Assert.Equal(33.2, VSAnalogConversions.ToInchHg(4095));
            Assert.Equal(144.6, VSAnalogConversions.ToCelsius(4095));
            Assert.Equal(-277.6, VSAnalogConversions.ToCelsius(0));
            Assert.Equal(5.999, VSAnalogConversions.ToBatteryVoltage(4095));
            Assert.Equal(7.5, VSAnalogConversions.ToPumpCurrent(4095));
            // 5 is the decimal precision; the three points lie 0.17 V apart.
            Assert.Equal(3.61, VSBatteryConversions.PercentageToVoltage(0), 5);
            Assert.Equal(3.78, VSBatteryConversions.PercentageToVoltage(50), 5);
            Assert.Equal(3.95, VSBatteryConversions.PercentageToVoltage(100), 5);
        }

        [Fact]
        public unsafe void ASentPacketParsesBackIntoTheSameStructForItsCallbacks()
        {
            var protocol = new NorraVioProtocol();
            var received = new BlockingCollection<VSCmdReq>();
            var reported = new BlockingCollection<VSCmdReq>();
            protocol.RegisterReceivePacketEvent<VSCmdReq>(received.Add);
            protocol.RegisterSentPacketEvent<VSCmdReq>(reported.Add);

            byte[] packet = Send(protocol, Command());
            // Expected bytes are opcode 02 00 and CRC 15 AE, then the payload in marshalled order.
            // The payload runs: prosthetist config 200, 0, 200, 10; user config 80, 40; command 1;
            // volume 50.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x15, 0xAE, 200, 0, 200, 10, 80, 40, 1, 50 }, packet);

            // Three extra bytes after the packet must not be consumed: the result is Full with len
            // 12.
            byte[] withTrailingBytes = new byte[packet.Length + 3];
            packet.CopyTo(withTrailingBytes, 0);
            uint len;
            Assert.Equal(Protocol.ParseResult.Full, Receive(protocol, withTrailingBytes, out len));
            Assert.Equal((uint)packet.Length, len);
            VSCmdReq back;
            Assert.True(received.TryTake(out back, Wait));
            Assert.Equal(Command(), back);

            // Fed the same bytes, SentPacket goes to sent-packet handlers instead of receive
            // handlers.
            fixed (byte* data = packet)
            {
                protocol.SentPacket(data, (uint)packet.Length);
            }
            Assert.True(reported.TryTake(out back, Wait));
            Assert.Equal(Command(), back);
        }

        [Fact]
        public void PartialUnknownAndCorruptPacketsAreReportedAsSuch()
        {
            var protocol = new NorraVioProtocol();
            var received = new BlockingCollection<VSCmdReq>();
            protocol.RegisterReceivePacketEvent<VSCmdReq>(received.Add);
            byte[] packet = Send(protocol, Command());
            uint len;

            // 2 bytes fall short of the header and 8 fall short of the payload; both ask for more
            // bytes.
            Assert.Equal(Protocol.ParseResult.Matching, Receive(protocol, new byte[] { 0x02, 0x00 }, out len));
            Assert.Equal(Protocol.ParseResult.Matching, Receive(protocol, packet.Take(8).ToArray(), out len));

            byte[] unknown = (byte[])packet.Clone();
            // Only the opcode's low byte is replaced, with an opcode that is not in the protocol's
            // table.
            unknown[0] = (byte)LLOpCode.LLOP_DEV_VER_REQ;
            Assert.Equal(Protocol.ParseResult.NoMatch, Receive(protocol, unknown, out len));

            byte[] corrupt = (byte[])packet.Clone();
            // Flipping the lowest bit of the last payload byte keeps the length valid but breaks
            // the CRC.
            corrupt[corrupt.Length - 1] ^= 0x01;
            Assert.Equal(Protocol.ParseResult.Fail, Receive(protocol, corrupt, out len));

            VSCmdReq none;
            // None of the three bad packets may reach the handler.
            Assert.False(received.TryTake(out none, TimeSpan.FromMilliseconds(200)));
            // The header struct has no opcode entry.
            Assert.Throws<ArgumentException>(() => protocol.SendPacket(new LLPktHdr()));
        }

        [Fact]
        public void OnlyRegisteredCallbacksOfThePacketsTypeAreCalled()
        {
            var first = new NorraVioProtocol();
            // restored is built from first; registrations made on first are expected to work
            // through restored, including removal.
            var restored = new NorraVioProtocol(first);
            var kept = new BlockingCollection<VSDrainRsp>();
            var removed = new BlockingCollection<VSDrainRsp>();
            var otherType = new BlockingCollection<VSDrainReq>();
            Protocol.ReceivePacketHandler<VSDrainRsp> removedHandler = removed.Add;
            first.RegisterReceivePacketEvent<VSDrainRsp>(kept.Add);
            first.RegisterReceivePacketEvent(removedHandler);
            first.RegisterReceivePacketEvent<VSDrainReq>(otherType.Add);
            restored.UnregisterReceivePacketEvent(removedHandler);

            // Includes a negative field, so the round trip must keep its sign.
            var drain = new VSDrainRsp { myStatus = 1, myPumpOn_ms = 1500, myTemp_tenthsC = -52, myCurr_mA = 300 };
            uint len;
            Assert.Equal(Protocol.ParseResult.Full, Receive(restored, Send(restored, drain), out len));

            VSDrainRsp back;
            Assert.True(kept.TryTake(out back, Wait));
            Assert.Equal(drain, back);
            // Waits 200 ms to show the removed handler gets nothing; the handler for the other
            // payload type must stay empty too.
            Assert.False(removed.TryTake(out back, TimeSpan.FromMilliseconds(200)));
            Assert.Empty(otherType);
        }
    }
}
