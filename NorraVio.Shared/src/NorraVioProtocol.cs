/*
 * Turns payload structs into packets and back. SendPacket looks up the struct's opcode, marshals
 * the struct behind a header holding that opcode and a CRC of the payload, and hands the bytes to
 * OnSend. Parse reverses this for both received and transmitted bytes: it finds the payload type
 * by opcode, checks length and CRC, and calls Protocol's private generic raise method through
 * reflection, closed over that type. Each handler registered for the struct then gets the decoded
 * value. Both directions share the OpCodes table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// The LL packet protocol: an LLPktHdr (opcode, then the CRC of the payload) followed by the
    /// packed payload struct.
    /// </summary>
    public class NorraVioProtocol : Protocol
    {
        /// <summary>
        /// The payload structs this protocol sends and receives, with their opcodes.
        /// </summary>
        private static readonly Dictionary<Type, LLOpCode> OpCodes = new Dictionary<Type, LLOpCode>
        {
            { typeof(VSCmdReq), LLOpCode.LLOP_VS_CMD_REQ },
            { typeof(VSStrmReq), LLOpCode.LLOP_VS_STRM_REQ },
            { typeof(LLFirmwareInitReq), LLOpCode.LLOP_FW_INIT_REQ },
            { typeof(LLFirmwareInitRsp), LLOpCode.LLOP_FW_INIT_RSP },
            { typeof(LLFirmwareDataRsp), LLOpCode.LLOP_FW_DATA_RSP },
            { typeof(VSEvtLogReq), LLOpCode.LLOP_VS_EVTLOG_REQ },
            { typeof(VSStrmAck), LLOpCode.LLOP_VS_STRM_ACK },
            { typeof(VSDrainReq), LLOpCode.LLOP_VS_DRAIN_REQ },
            { typeof(VSDrainRsp), LLOpCode.LLOP_VS_DRAIN_RSP },
            { typeof(VSUofASensorDataRsp), LLOpCode.LLOP_UA_SENSOR_RSP },
        };

        /// <summary>
        /// Found by name among Protocol's non-public instance methods. GetMethod returns null if
        /// the name is absent, and Parse would then fail when it invokes.
        /// </summary>
        private static readonly MethodInfo RaiseReceive = typeof(Protocol).GetMethod("raiseReceivePacketEvent", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo RaiseSent = typeof(Protocol).GetMethod("raiseSentPacketEvent", BindingFlags.Instance | BindingFlags.NonPublic);

        public NorraVioProtocol()
        {
        }

        /// <summary>
        /// ProtocolTests expects handlers registered on from to be called through the new protocol,
        /// and to be removable through it.
        /// </summary>
        public NorraVioProtocol(Protocol from) : base(from)
        {
        }

        /// <summary>
        /// Throws ArgumentException for a struct that has no opcode.
        /// </summary>
        public override unsafe void SendPacket<P>(P payload)
        {
            LLOpCode opCode;
            if (!OpCodes.TryGetValue(typeof(P), out opCode))
            {
                throw new ArgumentException(String.Concat("No opcode for ", typeof(P).Name, "!"), "payload");
            }

            // For VSCmdReq this is 4 + 8 = 12 bytes, the length ProtocolTests expects.
            byte[] packet = new byte[sizeof(LLPktHdr) + Marshal.SizeOf(typeof(P))];
            fixed (byte* data = packet)
            {
                LLPktHdr* header = (LLPktHdr*)data;
                // The payload is written first because the CRC is computed over the marshalled
                // bytes. The fresh buffer holds nothing to free, hence false.
                Marshal.StructureToPtr(payload, new IntPtr(data + sizeof(LLPktHdr)), false);
                // Stored in native byte order; for its command, ProtocolTests expects opcode bytes
                // 02 00 and CRC bytes 15 AE.
                header->myOpCode = (UInt16)opCode;
                header->myCRC = Crc(data + sizeof(LLPktHdr), (uint)(packet.Length - sizeof(LLPktHdr)));
                // Raised while the array is pinned. The pointer is valid only during the call, so
                // handlers must copy the bytes.
                raise_OnSend(data, (uint)packet.Length);
            }
        }

        internal override unsafe ParseResult ReceivePacket(byte* data, uint* len)
        {
            // *len comes in as the number of bytes available. On Full it goes out as the number
            // consumed, which leaves trailing bytes for the next call.
            return Parse(data, len, RaiseReceive);
        }

        internal override unsafe void SentPacket(byte* data, uint len)
        {
            // Passes the address of its own parameter, so the consumed length and the result are
            // both discarded.
            Parse(data, &len, RaiseSent);
        }

        /// <summary>
        /// Parses one packet from the start of data and hands its payload to raise. On Full, *len
        /// becomes the packet's length.
        /// </summary>
        private unsafe ParseResult Parse(byte* data, uint* len, MethodInfo raise)
        {
            // Example: 2 bytes are shorter than the header, so more bytes are needed.
            if (*len < sizeof(LLPktHdr))
            {
                return ParseResult.Matching;
            }

            // Read by value before the payload length is known; the opcode alone decides the
            // payload type.
            LLPktHdr header = *(LLPktHdr*)data;
            Type payloadType = null;
            // A linear scan of the table with no break: the last entry found with this opcode
            // wins.
            foreach (KeyValuePair<Type, LLOpCode> entry in OpCodes)
            {
                if ((UInt16)entry.Value == header.myOpCode)
                {
                    payloadType = entry.Key;
                }
            }
            if (payloadType == null)
            {
                return ParseResult.NoMatch;
            }

            uint payloadSize = (uint)Marshal.SizeOf(payloadType);
            // Example: 8 of the 12 bytes of a VSCmdReq packet give Matching rather than NoMatch,
            // because the opcode is known.
            if (*len < sizeof(LLPktHdr) + payloadSize)
            {
                return ParseResult.Matching;
            }

            byte* payload = data + sizeof(LLPktHdr);
            // Checked only once the whole payload is present. One flipped bit gives Fail, and no
            // handler is raised.
            if (Crc(payload, payloadSize) != header.myCRC)
            {
                return ParseResult.Fail;
            }

            *len = (uint)sizeof(LLPktHdr) + payloadSize;
            // PtrToStructure boxes a copy of the payload, so handlers never see the caller's
            // buffer. Invoke wraps any exception a handler throws in TargetInvocationException.
            raise.MakeGenericMethod(payloadType).Invoke(this, new Object[] { Marshal.PtrToStructure(new IntPtr(payload), payloadType) });
            return ParseResult.Full;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF.
        /// </summary>
        private static unsafe UInt16 Crc(byte* data, uint len)
        {
            // An empty payload leaves the initial 0xFFFF unchanged.
            UInt16 crc = 0xFFFF;
            for (uint i = 0; i < len; ++i)
            {
                // Each byte is folded into the high 8 bits, then shifted out one bit at a time,
                // with the polynomial XORed in whenever a set top bit leaves. The UInt16 casts
                // drop bits shifted past 16.
                crc ^= (UInt16)(data[i] << 8);
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                }
            }
            return crc;
        }
    }
}
