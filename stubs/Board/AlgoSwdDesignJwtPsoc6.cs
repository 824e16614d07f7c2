// Stand-in for the programmer's SWD design for secure PSoC 6 parts and its MicroBlaze byte code
// loader: word and block access, SROM calls through the IPC and the DMA block engine, run on
// the board stand-in and the chip in its socket.
using System;
using AlgoPhy;
using BoardStandIn;
using DataIO.Errors;

namespace AlgoSwdDesignJwtPsoc6
{
    public class AlgoSwdDesignJwtPsoc6
    {
        public enum BriteroPsoc6SwdErrorCode : uint
        {
            EASE_NONE = 0,
        }

        private readonly ProgrammerBoard _board;

        public AlgoSwdDesignJwtPsoc6(IAlgoFpgaMB3 api)
        {
            _board = api as ProgrammerBoard;
        }

        public uint SWD_WriteIO_BriteroPSoC6(uint address, uint data, bool debug)
        {
            return Status(_board.SwdConnected && _board.Chip.WriteWord(address, data));
        }

        public uint SWD_ReadIO_BriteroPsoc6(uint address, out uint data)
        {
            data = 0;
            return Status(_board.SwdConnected && _board.Chip.ReadWord(address, out data));
        }

        /// <summary> Hands the SROM a call word through the IPC structure and answers its status word. </summary>
        public uint SWD_CallSromApi_BriteroPsoc6(uint callIdAndParams, uint sramAddress, uint ipcBase, uint ipcInterruptStruct,
            uint lockStatusOffset, out uint data, bool debug)
        {
            data = _board.SwdConnected ? _board.Chip.CallSrom(callIdAndParams) : 0;
            return Status(_board.SwdConnected);
        }

        /// <summary> Programs the range data that the host handed the board, row by row, at main flash + offset. </summary>
        public MbApiResponse SWD_WriteBlockBriteroPsoc6Dma(uint offset, uint length, uint programCommand, uint sramScratch,
            uint ipcBase, uint ipcInterruptStruct, uint lockStatusOffset)
        {
            byte[] flash = Block(Psoc6Chip.MainFlashBase + offset, length, out int index);
            if (flash == null)
                return Failed(Psoc6Chip.MainFlashBase + offset, "is no block of main flash with its range data");
            Array.Copy(_board.RangeData, 0, flash, index, length);
            _board.Crc = ProgrammerBoard.Crc32(flash, index, (int)length);
            return _board.PendingBlock = new MbApiResponse();
        }

        /// <summary> Compares main flash + offset with the range data that the host handed the board. </summary>
        public MbApiResponse SWD_VerifyBlockBriteroPsoc6Dma(uint offset, uint length)
        {
            byte[] flash = Block(Psoc6Chip.MainFlashBase + offset, length, out int index);
            if (flash == null)
                return Failed(Psoc6Chip.MainFlashBase + offset, "is no block of main flash with its range data");
            _board.Crc = ProgrammerBoard.Crc32(flash, index, (int)length);
            _board.PendingBlock = Compare(Psoc6Chip.MainFlashBase + offset, flash, index, _board.RangeData, 0, length);
            return new MbApiResponse();
        }

        public MbApiResponse SWD_WaitBlockDma()
        {
            MbApiResponse result = _board.PendingBlock;
            _board.PendingBlock = new MbApiResponse();
            return result;
        }

        public uint GetCrc32ValueFromFpga()
        {
            return _board.Crc;
        }

        public uint SWD_ReadBlockBriteroPsoc6Dma(uint address, uint length, byte[] data)
        {
            return SWD_ReadBlockBriteroPsoc6(address, data, 0, length);
        }

        public uint SWD_ReadBlockBriteroPsoc6(uint address, byte[] data, uint offset, uint length)
        {
            int index = 0;
            byte[] memory = _board.SwdConnected ? _board.Chip.Memory(address, length, out index) : null;
            if (memory == null)
                return (uint)SwdErrorCode.SWD_ACK_FAULT;
            Array.Copy(memory, index, data, offset, length);
            return (uint)SwdErrorCode.SWD_OK;
        }

        public MbApiResponse SWD_VerifyBlockBriteroPsoc6(uint address, byte[] data, uint offset, uint length)
        {
            int index = 0;
            byte[] memory = _board.SwdConnected ? _board.Chip.Memory(address, length, out index) : null;
            return memory == null ? Failed(address, "cannot be read") : Compare(address, memory, index, data, offset, length);
        }

        private byte[] Block(uint address, uint length, out int index)
        {
            index = 0;
            if (!_board.SwdConnected || _board.RangeData == null || _board.RangeData.Length < length)
                return null;
            byte[] memory = _board.Chip.Memory(address, length, out index);
            return memory == _board.Chip.MainFlash ? memory : null;
        }

        private static MbApiResponse Compare(uint address, byte[] memory, int index, byte[] expected, uint offset, uint length)
        {
            for (uint i = 0; i < length; i++)
            {
                if (memory[index + i] != expected[offset + i])
                    return Failed(address + i, $"reads 0x{memory[index + i]:X2}, expected 0x{expected[offset + i]:X2}");
            }
            return new MbApiResponse();
        }

        private static MbApiResponse Failed(uint address, string what)
        {
            return new MbApiResponse { Fail = true, ResponseString = $" Verify failed: address 0x{address:X8} {what}" };
        }

        private static uint Status(bool ok)
        {
            return (uint)(ok ? SwdErrorCode.SWD_OK : SwdErrorCode.SWD_ACK_FAULT);
        }
    }
}

namespace AlgoBase
{
    public static class MicroBlazeHandler
    {
        /// <summary> Loads the SWD byte code of the design into the board's MicroBlaze and starts it. </summary>
        public static void LoadByteCode(AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6 design, IAlgoFpgaApi api)
        {
            (api as ProgrammerBoard)?.StartByteCode();
        }
    }
}
