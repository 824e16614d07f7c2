// Stand-in for the programmer board with the chip in its socket: the pins and supplies, the
// MicroBlaze mailbox that the SWD byte code answers through, the SWD port and the DMA block
// engine with its CRC-32. The state lives here, so every design object made on it sees one chip.
using System;
using System.Collections.Generic;
using AlgoPhy;

namespace BoardStandIn
{
    public class ProgrammerBoard : IAlgoFpgaMB3
    {
        private const uint StatusWord = 0x2FFC, CommandWord = 0x2FF8, JtagToSwdKey = 0x2FD4;
        private const uint ByteCodeStarted = 0x120055AA, HandshakeAnswered = 0x6700AA55, SwdFailure = 0x0A;
        private readonly Dictionary<uint, uint> _mailbox = new Dictionary<uint, uint>();
        private bool _byteCodeRunning;

        public ProgrammerBoard(Psoc6Chip chip)
        {
            Chip = chip;
        }

        public Psoc6Chip Chip { get; }
        public bool Powered { get; private set; }
        public bool SwdConnected { get; private set; }

        // The DMA block engine: the range data the host streams to the board, the CRC-32 of the
        // last block written or read back, and the answer of the block in progress.
        internal byte[] RangeData;
        internal uint Crc;
        internal MbApiResponse PendingBlock = new MbApiResponse();

        /// <summary> The host hands the board the data of the range that the driver writes or verifies next. </summary>
        public void LoadRangeData(byte[] data)
        {
            RangeData = data;
        }

        /// <summary> Called when the SWD byte code has been loaded into the MicroBlaze. </summary>
        internal void StartByteCode()
        {
            _byteCodeRunning = true;
            _mailbox[0x2FEC] = 0x00010002;
            _mailbox[StatusWord] = ByteCodeStarted;
        }

        /// <summary> The pins drive nothing that the chip stand-in answers to. </summary>
        public void SetPin(string pinName, bool high)
        {
        }

        public void MBControl(MBControlE control, bool active)
        {
            _byteCodeRunning = false;
            SwdConnected = false;
            _mailbox.Clear();
        }

        public uint MBReadMemory(uint address, bool debug)
        {
            _mailbox.TryGetValue(address, out uint value);
            return value;
        }

        public void MBWriteMemory(uint value, uint address)
        {
            _mailbox[address] = value;
            if (!_byteCodeRunning || address != CommandWord)
                return;
            if (value == 0xF)
                _mailbox[StatusWord] = HandshakeAnswered;
            else if (value == 0x11)
            {
                SwdConnected = Powered && MBReadMemory(JtagToSwdKey, false) == 0x6BA02477;
                _mailbox[StatusWord] = SwdConnected ? 0 : SwdFailure;
            }
        }

        public void VccPowerUp(float voltage)
        {
            Chip.PowerCycle();
            Powered = true;
        }

        public void VioPowerUp(float voltage)
        {
        }

        public void VccPowerDown()
        {
            Powered = false;
            SwdConnected = false;
        }

        public void VioPowerDown()
        {
        }

        public void SWD_Setup(uint frequencyHz, bool pushPull, bool lineReset)
        {
        }

        /// <summary> Reads a DP register; 0xA5 is IDCODE. </summary>
        public uint SwdRead32(uint request, ref uint data)
        {
            data = SwdConnected && request == 0xA5 ? 0x6BA02477u : 0u;
            return SwdConnected ? 0u : (uint)DataIO.Errors.SwdErrorCode.SWD_ACK_FAULT;
        }

        /// <summary> CRC-32 (IEEE 802.3), as the board's block engine computes it. </summary>
        public static uint Crc32(byte[] data, int index, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = index; i < index + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }
    }
}
