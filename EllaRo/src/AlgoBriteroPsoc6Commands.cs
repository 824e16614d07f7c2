/*
 * Drives a target chip over SWD: single-word register access, SROM system calls whose arguments
 * sit in an SRAM scratch region, flash erase, program, read and verify, eFuse read, blow and
 * verify, and command sequences read from base64url JSON tokens. Most operations write a parameter
 * block into the scratch region, run the SROM call, test the returned status word and then read
 * any reply. GetPartialContentsOfEntranceExam sets the scratch address and size the others use.
 * GenerateHashOfFlashRegion produces the hash that fuse programming and verification consume, and
 * ProcessRotAuth stores the product ID that ProcessProvReq checks.
 */
using System;
using AlgoSwdDesignJwtPsoc6;
using AlgoPhy;
using DataIO.Viper.DriverInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace EllaRo
{
    /// <summary>
    /// Wraps the SWD and SROM API sequences for the chip. Every method reports its result as a
    /// BriteroPsoc6ErrorCode, and most of them also return the raw word of the last SROM call
    /// through data32.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6Commands
    {
        /// <summary>
        /// Only CallSromApi reads this field, and it takes the IPC base, the interrupt structure
        /// address and the lock status offset from it. The other methods take the scratch address
        /// from their own AlgoBriteroPsoc6Data argument. If a caller passes a different data object
        /// to a method, the parameter block goes where that argument says, while the IPC settings
        /// still come from the object given to the constructor.
        /// </summary>
        public AlgoBriteroPsoc6Data _briteroPsoc6Data;

        // ============================================================================

        //                             CONSTRUCTOR

        // ============================================================================

        public AlgoBriteroPsoc6Commands(AlgoBriteroPsoc6Data briteroPsoc6Data)
        {

            // The stored object is what every CallSromApi in this class reads its IPC addresses
            // from. It must therefore hold those addresses before the first SROM call is made
            // through this instance.
            _briteroPsoc6Data = briteroPsoc6Data;
        }

        /// <summary>
        /// Maps the raw status word from WriteIO, ReadIO or the driver's SROM call to a level-1
        /// code by exact comparison. A word with extra bits set, such as 0x101, matches no branch
        /// and falls to the unknown code, and so does every value from 0x0F to 0xDFFF.
        /// </summary>
        public BriteroPsoc6ErrorCode GetLevel1ErrorCode(uint swdErrorCode)
        {
            // Codes that are not listed, including success, leave L1_ERROR_UNKNOWN. Callers OR the
            // result into higher-level codes, so these values must not share bits with those
            // codes.
            BriteroPsoc6ErrorCode l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_UNKNOWN;

            // Each branch tests one exact value. A raw 0x05 gives the parity-bit code and 0x0B
            // gives the compare-block code. 0xE000 is tested before 0x0E, but the two values
            // differ, so swapping their order would not change any result.
            if(swdErrorCode == 0x01)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_WAIT;
            else if(swdErrorCode == 0x02)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_FAULT;
            else if(swdErrorCode == 0x03)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_NONE;
            else if(swdErrorCode == 0x04)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_OTHER;
            else if(swdErrorCode == 0x05)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT;
            else if(swdErrorCode == 0x06)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_FPGA_INTERNAL_SWD_TIMEOUT;
            else if(swdErrorCode == 0x07)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_IPC_ACQUIRE_SWD_TIMEOUT;
            else if(swdErrorCode == 0x08)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_LOCK_STATUS_SWD_TIMEOUT;
            else if(swdErrorCode == 0x09)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_SROM_API_STATUS_SWD_TIMEOUT;
            else if(swdErrorCode == 0x0A)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_JTAGTOSWD_SWD_FAILURE;
            else if(swdErrorCode == 0x0B)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_READ_COMPARE_FLASH_BLOCK_SWD_CMP_BLK;
            else if(swdErrorCode == 0x0C)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_LOCK_STATUS_SWD_RETRIES;
            else if(swdErrorCode == 0x0D)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_SROM_API_STATUS_SWD_RETRIES;
            else if(swdErrorCode == 0xE000)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNPROCESSED;
            else if(swdErrorCode == 0x0E)
                l1ErrorCode = BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNEXPECTED_ID;

            // The returned code is never combined here. Callers such as EraseFlashBySector and
            // ProgramFlash OR it with their own stage code, for example
            // L3_ERROR_PROGRAM_FLASH_SROM_API | L1_ERROR_SWD_ACK_FAULT.
            return l1ErrorCode;
        }

        /// <summary>
        /// Performs one 32-bit write with no retry, unlike ReadIO and CallSromApi, which retry
        /// parity errors. The raw driver status comes back unchanged, and callers compare it with
        /// SWD_OK and pass any other value to GetLevel1ErrorCode. Every caller in this class passes
        /// false for debug.
        /// </summary>
        public uint WriteIO(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint addr32, uint data32, bool debug = false)
        {
            // The driver object lives inside the parameters argument, so a single instance of this
            // class can drive whichever probe the caller supplies on each call.
            return SwdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_WriteIO_BriteroPSoC6(addr32, data32, debug);
        }

        /// <summary>
        /// Reads one 32-bit word. The return value is the raw SWD status, not a
        /// BriteroPsoc6ErrorCode, so callers convert it themselves through GetLevel1ErrorCode.
        /// </summary>
        public uint ReadIO(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint addr32, out uint data32)
        {
            uint retStatus = 0;
            uint apAddr = 0;
            uint retryCounter = 0;

            // Only parity errors are retried, up to 3 attempts in total. Any other status returns
            // after the first attempt, and data32 holds the value from the last attempt.
            do
            {
                apAddr = 0;
                // Each attempt performs a fresh SWD transaction on the same address, so a register
                // with read side effects is read up to three times when parity errors repeat.
                retStatus = SwdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_ReadIO_BriteroPsoc6(addr32, out apAddr);
                retryCounter++;
                // Only the parity code is logged. Other failures leave the loop at once without a
                // message.
                if(retStatus == (uint)DataIO.Errors.SwdErrorCode.SWD_ACK_PARITY_BIT)
                {
                    Console.WriteLine(" Parity Bit Error during ReadIO. Retry attempt {0}", retryCounter);
                }
            } while ((retStatus == (uint)DataIO.Errors.SwdErrorCode.SWD_ACK_PARITY_BIT) && retryCounter < 3);

            // data32 is assigned on every path, including failure, so a caller must check the
            // returned status before using the value.
            data32 = apAddr;
            return retStatus;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode CallSromApi(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint callIdAndParams, uint sramAddr, bool debug, out uint data32)
        {
            // Runs one SROM system call through the driver. callIdAndParams is either an inline
            // call word, as in CheckSiliconID and ReadFuseByte, or the scratch address of a
            // parameter block already written, as in ProgramFlash and SendRegionHash. ERROR_OK
            // here only means the SWD transfers worked. Whether the SROM itself succeeded is
            // carried in data32 and is tested by every caller in this class with
            // IsSystemCallStatusSuccess.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint apAddr = 0;
            uint retStatus = 0;
            uint retryCounter = 0;

            // data32 starts at 0 so the out parameter has a value before the loop. After the loop
            // it is overwritten with the word from the last attempt.
            data32 = 0;
            // The same retry rule as ReadIO applies: up to 3 attempts, and only on a parity error.
            do
            {
                apAddr = 0;
                // The three IPC arguments come from the field set in the constructor and not from
                // any per-call argument, so every SROM call made by this instance goes through the
                // same IPC structure.
                retStatus = SwdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_CallSromApi_BriteroPsoc6(callIdAndParams, sramAddr, _briteroPsoc6Data.AddressMemBaseIpc, _briteroPsoc6Data.AddressIpcIntrStruct, _briteroPsoc6Data.OffsetIpcStructLockStatus, out apAddr, debug);
                retryCounter++;
                if(retStatus == (uint)DataIO.Errors.SwdErrorCode.SWD_ACK_PARITY_BIT)
                {
                    // Each retry is logged with its attempt number, so a persistent fault shows up
                    // as lines numbered 1, 2 and 3 before the call gives up.
                    Console.WriteLine(" Parit Bit Error during SROM API. Retry attempt {0}", retryCounter);
                }
            } while ((retStatus == (uint)DataIO.Errors.SwdErrorCode.SWD_ACK_PARITY_BIT) && retryCounter < 3);

            // A parity error that survives all attempts is mapped directly. Other failures go
            // through GetLevel1ErrorCode, and the raw returned word is passed out in every case.
            if(retStatus == (uint)DataIO.Errors.SwdErrorCode.SWD_ACK_PARITY_BIT)
                status = BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT;
            else if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                status = GetLevel1ErrorCode(retStatus);
            else
                status = BriteroPsoc6ErrorCode.ERROR_OK;

            data32 = apAddr;
            // The caller receives ERROR_OK or a level-1 code only. Each caller ORs its own stage
            // code onto a failure.
            return status;
        }

        // =======================================================================
        public bool IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint data32)
        {
            // A pure bit test with no device access. It can run on any word already obtained, such
            // as data32 from CallSromApi.
            bool status = false;

            // A call succeeded when the top nibble of the returned word is 0xA, whatever the lower
            // 28 bits hold. 0xA0000003 passes and 0xF0000001 fails.
            if((data32 & AlgoBriteroPsoc6Constants.MXS40_SROMAPI_STATUS_MSK) == AlgoBriteroPsoc6Constants.MXS40_SROMAPI_STAT_SUCCESS)
            {
                status = true;
            }

            // false covers every word whose top nibble is not 0xA, including 0x00000000 when a
            // call left data32 at its initial value.
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadProtectionStage(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, out uint data32)
        {
            // The first three reads only print their values and their statuses are not checked.
            // The outcome depends on one more read of CPUSS_PROTECTION, and data32 ends up holding
            // that last read's value.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            data32 = 0xDEADBEEF;

            ReadIO(SwdBriteroPsoc6Parameters, 0x40210500, out data32);
            Console.WriteLine(" CPU Protection State @ 0x40210500 = {0}", data32);


            // Console output only. A failing read here does not change the method's result.
            ReadIO(SwdBriteroPsoc6Parameters, 0x402020C4, out data32);
            Console.WriteLine(" CPU Protection State @ 0x402020C4 = {0}", data32);

            ReadIO(SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Constants.CPUSS_PROTECTION, out data32);
            Console.WriteLine(" CPU Protection State @ 0x402C082B = {0}", data32);


            // The result is ERROR_READING_CPUSS_PROTECTION with no level-1 detail ORed in, unlike
            // most failures in this class.
            if(ReadIO(SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Constants.CPUSS_PROTECTION, out data32) != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
            {
                status = BriteroPsoc6ErrorCode.ERROR_READING_CPUSS_PROTECTION;
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode CheckSiliconID(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, byte[] HexID, AlgoBriteroPsoc6Data BriteroPsoc6Data, out uint data32)
        {
            // Makes two SROM calls through the same scratch address. The Type0 word supplies the
            // family ID bytes and the revision nibbles, and the Type1 word supplies the silicon ID
            // bytes. On success the fields are stored into BriteroPsoc6Data, the device
            // description is looked up, and the ID bytes are compared with HexID.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint retData32Type0 = 0;
            uint retData32Type1 = 0;

            data32 = 0;

            uint sromApiType0CheckSiliconId = AlgoBriteroPsoc6Constants.MXS40_SROMAPI_SILID_CODE;
            // No parameter block is written first. The whole request is encoded in the inline call
            // word, and only the scratch address is passed for the SROM to use.
            status = CallSromApi(SwdBriteroPsoc6Parameters, sromApiType0CheckSiliconId, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out retData32Type0);

            // data32 is set before any status check, so a caller sees the raw Type0 word even when
            // this first call fails.
            data32 = retData32Type0;

            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The result is the stage code ORed with the low-level code, so both causes can be
                // read back from one value.
                status = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE0 | status;
            }
            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, retData32Type0) != true)
            {
                // This failure is not ORed with anything, because the SWD transfer itself worked
                // and only the SROM status nibble was wrong.
                status = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE0_SYSCALL_FAILURE;
            }
            else
            {
                // Get both fields of silicon ID, need this ID for procturing
                uint sromApiType1CheckSiliconId = 0x00000101;
                // The second call runs only after the first succeeded, and data32 reports the raw
                // word of the last call made.
                status = CallSromApi(SwdBriteroPsoc6Parameters, sromApiType1CheckSiliconId, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out retData32Type1);

                // After this assignment the Type0 word no longer reaches the caller through
                // data32. It survives only in the fields stored below.
                data32 = retData32Type1;

                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE1 | status;
                }
                else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, retData32Type1) != true)
                {
                    // The Type0 fields are not stored on this path, so BriteroPsoc6Data keeps
                    // whatever ID values it held before.
                    status = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE1_SYSCALL_FAILURE;
                }
                else
                {
                    // Both call words and both returned words are printed in hex before any
                    // comparison, so a later mismatch can be diagnosed from the log.
                    Console.WriteLine(" CheckSiliconID: Register 0x{0:X8} - Value 0x{1:X8}", sromApiType0CheckSiliconId, retData32Type0);
                    Console.WriteLine(" CheckSiliconID: Register 0x{0:X8} - Value 0x{1:X8}", sromApiType1CheckSiliconId, retData32Type1);

                    // For Type0 = 0xA0211234 this gives idLoByte 0x34, idHiByte 0x12, rev 2 from
                    // bits 23..20 and mrev 1 from bits 19..16. The status nibble in bits 31..28 is
                    // dropped by every mask.
                    byte idLoByte = (byte)(retData32Type0 & 0xFF);
                    byte idHiByte = (byte)((retData32Type0 & 0xFF00) >> 8);
                    byte rev = (byte)((retData32Type0 & 0xF00000) >> 20);
                    byte mrev = (byte)((retData32Type0 & 0xF0000) >> 16);
                    // For Type1 = 0xA000E201 this gives slIdLo 0x01 and slIdHi 0xE2. Only the low
                    // 16 bits of the Type1 word are used.
                    byte slIdLo = (byte)(retData32Type1 & 0xFF);
                    byte slIdHi = (byte)((retData32Type1 & 0xFF00) >> 8);

                    // The family ID is stored high byte first, the same order in which HexID[0]
                    // and HexID[1] are compared below.
                    BriteroPsoc6Data.chipFamilyID[0] = idHiByte;
                    BriteroPsoc6Data.chipFamilyID[1] = idLoByte;
                    BriteroPsoc6Data.chipRevisionMajor[0] = rev;
                    BriteroPsoc6Data.chipRevisionMinor[0] = mrev;
                    // The silicon ID is also stored high byte first. The six stored fields are
                    // written before the HexID comparison, so they hold the chip's values even
                    // when the match fails.
                    BriteroPsoc6Data.chipSiliconIDHiLo[0] = slIdHi;
                    BriteroPsoc6Data.chipSiliconIDHiLo[1] = slIdLo;
                    // The packed ID keeps the silicon ID high byte in bits 31..24, its low byte in
                    // bits 23..16, the major revision in bits 15..12 and the minor revision in
                    // bits 11..8, with the low byte always 0. For Type1 = 0x0000E201 and Type0 =
                    // 0x00210000 the result is 0xE2000000 | 0x00010000 | 0x2000 | 0x0100 =
                    // 0xE2012100. Lookup keys in IdToDeviceDescription must use this same layout.
                    BriteroPsoc6Data.chipSiliconID = ((retData32Type1 & 0xFF00) << 16) | ((retData32Type1 & 0xFF) << 16) | ((retData32Type0 & 0xF00000) >> 8) | ((retData32Type0 & 0xF0000) >> 8);

                    // Get the device desc from the device id
                    string siliconDevDescr;
                    // A packed ID with no entry in the table does not fail the check. It only sets
                    // the fixed fallback description, and the ID match below still decides the
                    // status.
                    if(!AlgoBriteroPsoc6Constants.IdToDeviceDescription.TryGetValue(BriteroPsoc6Data.chipSiliconID, out siliconDevDescr))
                        BriteroPsoc6Data.BriteroPsoc6DeviceDescription = "Device Information not available!";
                    else
                        BriteroPsoc6Data.BriteroPsoc6DeviceDescription = siliconDevDescr;

                    // HexID must hold at least 4 bytes in the order family high, family low,
                    // silicon ID high, silicon ID low. The revision nibbles are recorded but take
                    // no part in the match.
                    if((idHiByte != HexID[0]) || (idLoByte != HexID[1]) || (slIdHi != HexID[2]) || (slIdLo != HexID[3]))
                    {
                        // ERROR_CHECK_SILICON_ID carries no level-1 part, because both SROM calls
                        // succeeded and only the values differ from HexID.
                        status = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID;
                    }
                    else
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }
            }

            return status;
        }

        // ===============================================================================
        public BriteroPsoc6ErrorCode ReadUniqueId(SwdBriteroPsoc6Parameters swdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data briteroPsoc6Data)
        {
            // Depends on ReadFlash, which reads exactly 512 bytes, so the local buffer is sized to
            // that fixed block.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint flashStartAddr = 0x16000000;
            byte[] data = new byte[512];

            // Reads one 512-byte block at 0x16000000 and keeps its first chipUniqueID.Length
            // bytes, so that length must not exceed 512.
            status = ReadFlash(swdBriteroPsoc6Parameters, flashStartAddr, 0, data);
            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The ReadFlash failure code is replaced, not ORed, so the caller sees only
                // ERROR_READ_UNIQUE_ID.
                status = BriteroPsoc6ErrorCode.ERROR_READ_UNIQUE_ID;
            }
            else
            {
                // The copy starts at index 0 of the read block, so the unique ID is the first
                // chipUniqueID.Length bytes found at the read address.
                Array.Copy(data, briteroPsoc6Data.chipUniqueID, briteroPsoc6Data.chipUniqueID.Length);
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode CheckFactoryHash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out uint data32)
        {
            // Makes a single inline SROM call with no parameter block written first. data32
            // receives the raw returned word on success and on failure alike, because CallSromApi
            // always assigns its out value.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint sromApiVerifyFactoryHash = AlgoBriteroPsoc6Constants.MXS40_SROMAPI_CHECK_FACTORY_HASH_CODE;
            status = CallSromApi(SwdBriteroPsoc6Parameters, sromApiVerifyFactoryHash, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out data32);

            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The stage code is ORed with the level-1 code from CallSromApi, following the
                // same pattern as CheckSiliconID.
                status = BriteroPsoc6ErrorCode.ERROR_CHECK_FACTORY_HASH | status;
            }
            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, data32) != true)
            {
                status = BriteroPsoc6ErrorCode.ERROR_CHECK_FACTORY_HASH_SYSCALL_FAILURE;
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }


            return status;
        }

        // ====================================================================================================
        public BriteroPsoc6ErrorCode EraseFlash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, byte protectionState, uint mainFlashSize, uint mainFlashRowSize, uint mainFlashRowsPerSector, uint workFlashSize, uint workFlashRowSize, out uint data32)
        {
            // Erases main flash sector by sector first. Only if that fully succeeds, and only for
            // the erase job, does it overwrite the work flash with zero bytes through
            // ProgramFlash. data32 carries the raw word of the last SROM call made on either path.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            // workFlashRowSize must be non-zero, or this integer division throws
            // DivideByZeroException before anything on the chip is touched. With 0x8000 and 512
            // the result is 64.
            uint numFlashSlice = workFlashSize / workFlashRowSize;
            // ProgramFlash takes 512 bytes per slice from this buffer, so the last slice needs 512
            // * numFlashSlice bytes. That fits within workFlashSize only when workFlashRowSize is
            // at least 512.
            byte[] secureDataAll0 = new byte[workFlashSize];

            Console.WriteLine(" Starting Erase MAIN Flash...");
            // A main flash failure skips the work flash completely and its code is returned
            // unchanged.
            status = EraseFlashBySector(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, mainFlashSize, mainFlashRowSize, mainFlashRowsPerSector, out data32);

            if(status == BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // Work flash is only erased when the erase job is executed
                if((SwdBriteroPsoc6Parameters.WorkFlashSize != 0) & (SwdBriteroPsoc6Parameters.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.EraseFlash))
                {
                    for(uint i = 0; i < secureDataAll0.Length; i++)
                    {
                        secureDataAll0[i] = 0;
                    }

                    // Program secure/work flash with 0's
                    Console.WriteLine(" Starting Erase Work Flash...");
                    // The work flash base address is fixed here and does not depend on any
                    // argument.
                    uint secureFlashStartAddr = 0x14000000;
                    for(uint sliceNumber = 0; sliceNumber < numFlashSlice; sliceNumber++)
                    {
                        // Both the buffer index and the target address step 512 per slice,
                        // independent of workFlashRowSize, which only sets how many slices there
                        // are. For workFlashSize 0x8000 and row size 512 this gives 64 slices,
                        // covering 0x14000000 to 0x14007FFF. The first failing slice returns at
                        // once, and the slices already written stay written.
                        status = ProgramFlash(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, secureFlashStartAddr + (512 * sliceNumber), sliceNumber, secureDataAll0, AlgoBriteroPsoc6Constants.MXS40_SROMAPI_WRITEROW_CODE, out data32);
                        if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                        {
                            // The code already returned by ProgramFlash is ORed with the work
                            // flash stage code, so the result can hold three layers: the work
                            // flash stage, the ProgramFlash step and the level-1 SWD code.
                            status = BriteroPsoc6ErrorCode.ERROR_ERASE_WFLASH | status;
                            return status;
                        }
                    }
                }

                // Reached both after all slices were written and when the work flash step was
                // skipped, so ERROR_OK alone does not show whether the work flash was touched.
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode EraseFlashBySector(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint flashSize, uint mainFlashRowSize, uint mainFlashRowsPerSector, out uint data32)
        {
            // Each sector gets a two-word parameter block at scratch+0 and scratch+4, followed by
            // an SROM call that passes the scratch address as the call word. The first failure in
            // any of the three steps returns at once.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint retStatus = 0;
            uint sectorEraseFlashSromApi = 0;
            uint mainFlashSectorSize = 0; ;

            // If either factor is 0, the sector size is 0 and the division below throws
            // DivideByZeroException.
            mainFlashSectorSize = mainFlashRowSize * mainFlashRowsPerSector;

            // Integer division drops any partial sector. For a 0x100000-byte flash with 512-byte
            // rows and 256 rows per sector, the sector size is 0x20000 and 8 sectors are erased,
            // starting at 0x10000000, 0x10020000, and so on.
            uint numSector = flashSize / mainFlashSectorSize;

            // When numSector is 0, for example when flashSize is smaller than one sector, the loop
            // never runs and the method returns ERROR_OK with data32 still 0.
            data32 = 0;

            for(uint iSector = 0; iSector < numSector; iSector++)
            {
                // Both parameter words are written again before every sector's call, so each call
                // sees the address of its own sector. The first failing sector returns at once,
                // and the earlier sectors stay erased.
                retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, AlgoBriteroPsoc6Constants.MXS40_SROMAPI_ERASESECTOR_CODE, false);
                // A failed write of the command word stops the whole erase, so no SROM call is
                // made with a stale block left from an earlier sector.
                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                {
                    status = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(retStatus);
                    return status;
                }

                // Sectors start at MEM_BASE_FLASH and follow each other with no gaps, sector
                // iSector starting iSector * mainFlashSectorSize bytes in.
                uint sectorAddress = AlgoBriteroPsoc6Constants.MEM_BASE_FLASH + (iSector * mainFlashSectorSize);
                retStatus = WriteIO(SwdBriteroPsoc6Parameters, (BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x04), sectorAddress, false);
                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                {
                    status = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_ADDRESSED_TOBE_ERASED | GetLevel1ErrorCode(retStatus);
                    return status;
                }

                // The scratch address is passed as the call word, so the SROM reads the two-word
                // block just written.
                status = CallSromApi(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out sectorEraseFlashSromApi);

                // data32 is overwritten for each sector, so after the loop it holds the word from
                // the last sector's call, or from the failing one.
                data32 = sectorEraseFlashSromApi;

                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_ERASE_FLASH_SECTOR | status;
                    return status;
                }
                else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, sectorEraseFlashSromApi) != true)
                {
                    // A failed SROM status is returned without a level-1 part, because the SWD
                    // transfers themselves worked.
                    status = BriteroPsoc6ErrorCode.ERROR_SECTOR_ERASE_FLASH_SYSCALL_FAILURE;
                    return status;
                }
            }

            // Reached only after every sector's call passed both the SWD check and the status
            // nibble check.
            status = BriteroPsoc6ErrorCode.ERROR_OK;

            return status;
        }

        // ===========================================================================
        // No provisions for restoration of states if any of the critical steps fail
        public BriteroPsoc6ErrorCode ProgramFlash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint FlashStartAddr, uint sliceNumber, byte[] Data, uint Code, out uint data32)
        {
            // Writes one 512-byte slice to the flash address given by the caller. FlashStartAddr
            // picks the target and sliceNumber picks only the source bytes in Data, so the two are
            // chosen independently. EraseFlash keeps them in step by passing base + 512 *
            // sliceNumber.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint retStatus = 0;

            data32 = 0;

            // Parameter block layout for the SROM call: scratch+0 holds the command code, +4 holds
            // 0x00010106, +8 holds the target flash address, +12 holds a pointer to the data, and
            // the data itself starts at +16. The call below runs only after every word has been
            // written. Any write failure stops before the call, so a partly filled block is never
            // executed.
            retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, Code, false);
            // Every failure before the SROM call keeps the nested if/else shape, so status is set
            // once and falls through to the single return at the end. Only the data loop below
            // returns early.
            if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
            {
                status = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_SROM_API | GetLevel1ErrorCode(retStatus);
            }
            else
            {
                uint dataIntegrityStatusAddr = 0x00010106;
                // This fixed word goes to scratch+4 on every call, whatever Code or the target
                // address are.
                retStatus = WriteIO(SwdBriteroPsoc6Parameters, (BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x04), dataIntegrityStatusAddr, false);
                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                {
                    status = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_DATA_AND_INTEGRITY_CHECK | GetLevel1ErrorCode(retStatus);
                }
                else
                {
                    // The target address goes into the block unchanged, so it must already be the
                    // correct flash address for this slice.
                    retStatus = WriteIO(SwdBriteroPsoc6Parameters, (BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x08), FlashStartAddr, false);
                    if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                    {
                        status = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_START_ADDRESS | GetLevel1ErrorCode(retStatus);
                    }
                    else
                    {
                        // The data bytes to be written into flash needs to be loaded from SRAM_SCRATCH + FLASH_DATABYTE_LOCATION 
                        uint dataAddr = BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x10;
                        // The pointer written here is scratch+0x10, so the SROM finds the data
                        // directly after the four parameter words.
                        retStatus = WriteIO(SwdBriteroPsoc6Parameters, (BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x0C), dataAddr, false);
                        if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                        {
                            status = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_DATABYTE_LOCATION | GetLevel1ErrorCode(retStatus);
                        }
                        else
                        {
                            // Each call always writes exactly 512 bytes, which is 128 words, into
                            // SRAM starting at scratch + 0x10, whatever the row size.
                            for(uint indexData = 0; indexData < 512; indexData += 4)
                            {
                                // Packs four bytes little-endian, so bytes 0x11,0x22,0x33,0x44
                                // become 0x44332211. The slice picks its 512 bytes from Data, so
                                // slice 2 reads bytes 1024..1535, and Data must hold at least 512
                                // * (sliceNumber + 1) bytes.
                                uint gRAMData = ((uint)Data[((512 * sliceNumber) + indexData) + 3] << 24) + ((uint)Data[((512 * sliceNumber) + indexData) + 2] << 16) + ((uint)Data[((512 * sliceNumber) + indexData) + 1] << 8) + Data[((512 * sliceNumber) + indexData)];
                                // Each word goes to dataAddr + indexData, which fills scratch+0x10
                                // up to scratch+0x20F. The scratch region must be at least 0x210
                                // bytes for the block to fit.
                                retStatus = WriteIO(SwdBriteroPsoc6Parameters, (dataAddr + indexData), gRAMData, false);
                                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                {
                                    // A failure part way through leaves earlier data words in
                                    // SRAM, but the method returns before the SROM call, so
                                    // nothing is written to flash.
                                    status = BriteroPsoc6ErrorCode.L3_ERROR_WRITEIO_NOTIFY_IPC_STRUCT | GetLevel1ErrorCode(retStatus);
                                    return status;
                                }
                            }

                            uint programFlash = 0;
                            // Passing the scratch address as the call word hands the SROM the
                            // parameter block built above, not an inline command ID.
                            status = CallSromApi(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out programFlash);

                            // data32 is set before the status is classified, so the caller sees
                            // the SROM word even for a syscall failure.
                            data32 = programFlash;

                            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                // The stage code is ORed with the CallSromApi code, which is
                                // either a level-1 code or the parity code.
                                status = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH | status;
                            }
                            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, programFlash) != true)
                            {
                                // Returned without a level-1 part. The caller can read the SROM's
                                // own word from data32 to tell the failures apart.
                                status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_FLASH_SYSCALL_FAILURE;
                            }
                            else 
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_OK;
                            }
                        }
                    }
                }
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode VerifyFlash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint FlashStartAddr, byte[] DataToBeVerified)
        {
            // The compare is done by the driver. This method only converts the response's Fail
            // flag into a status and reports no mismatch address or count.
            AlgoPhy.MbApiResponse apiResponse = new AlgoPhy.MbApiResponse();
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // Compares a fixed 512-byte block, starting at index 0 of DataToBeVerified.
            apiResponse = SwdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_VerifyBlockBriteroPsoc6(FlashStartAddr, DataToBeVerified, 0, 512);
            if(apiResponse.Fail)
            {
                status = BriteroPsoc6ErrorCode.ERROR_VERIFY_FLASH;
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode VerifyFlashDma(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint FlashStartAddr, uint length)
        {
            AlgoPhy.MbApiResponse apiResponse = new AlgoPhy.MbApiResponse();
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // Unlike VerifyFlash, no expected data is passed here. The caller supplies only the
            // start address and the length, and the result again comes only from the Fail flag.
            apiResponse = SwdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_VerifyBlockBriteroPsoc6Dma(FlashStartAddr, length);
            if(apiResponse.Fail)
            {
                status = BriteroPsoc6ErrorCode.ERROR_VERIFY_FLASH;
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadFlash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, uint FlashStartAddr, uint offset, byte[] DataToBeRead)
        {
            // Reads one fixed 512-byte block through the driver. Only pass or fail is reported, as
            // ERROR_READ_FLASH or ERROR_OK, with no level-1 detail.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] Data = new byte[512];

            // Always reads 512 bytes into DataToBeRead starting at offset, so the buffer needs
            // offset + 512 bytes. Any non-zero return counts as a failure.
            if(SwdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_ReadBlockBriteroPsoc6(FlashStartAddr, DataToBeRead, offset, 512) != 0)
            {
                status = BriteroPsoc6ErrorCode.ERROR_READ_FLASH;
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadFlashDma(SwdBriteroPsoc6Parameters swdBriteroPsoc6Parameters, uint flashStartAddress, uint length, byte[] data)
        {
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] tmpData = new byte[512];

            // The length is passed through unchanged, so data must hold at least length bytes for
            // the driver to fill. Any non-zero driver return is reported as ERROR_READ_FLASH.
            if(swdBriteroPsoc6Parameters.AlgoSwdDesignJwtPsoc6.SWD_ReadBlockBriteroPsoc6Dma(flashStartAddress, length, data) != 0)
            {
                status = BriteroPsoc6ErrorCode.ERROR_READ_FLASH;
            }
            else  // All is ok
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }
        
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadFuseByte(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint byteAddr, out byte DataToBeRead, out uint data32)
        {
            // Reads one fuse byte with a single inline SROM call. DataToBeRead stays 0 on every
            // failure path, so a caller must check the status and not treat 0 as an unblown byte.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint sromApiReadEfuseByte;
            uint retData32Type1 = 0;

            DataToBeRead = 0;
            data32 = 0;

            // The fuse byte address goes in bits 8 and up. Byte 0x2B gives 0x03002B01. The offsets
            // used in this class are 0..127.
            sromApiReadEfuseByte = AlgoBriteroPsoc6Constants.MXS40_SROMAPI_READ_FUSE_CODE + (byteAddr << 8);

            // No parameter block is written for this call. The scratch address is only handed to
            // the SROM.
            status = CallSromApi(SwdBriteroPsoc6Parameters, sromApiReadEfuseByte, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out retData32Type1);

            data32 = retData32Type1;

            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // Failures carry the level-3 stage code ORed with the lower code, so a caller that
                // ORs its own stage code on top, as ReadSecureHash does, produces a three-layer
                // code.
                status = BriteroPsoc6ErrorCode.L3_ERROR_READ_EFUSE_BYTE | status;
            }
            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, retData32Type1) != true)
            {
                status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_BYTE_SYSCALL_FAILURE;
            }
            else
            {
                // The fuse byte is the low byte of the returned word, which also carries the 0xA
                // status nibble.
                DataToBeRead = (byte)retData32Type1;
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode BlowFuseBit(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint eFuseOffset, uint bitPosition, out uint data32)
        {
            // Blows a single fuse bit. eFuseOffset is a byte offset across the whole fuse array
            // and is split into a block number and an offset inside that block before the call
            // word is built.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint sromApiBlowEfuseByte;
            uint retData32Type1 = 0;

            data32 = 0;

            uint SiBlockOffset = 0;

            // Adjust (eFuseOffset) to refer to the correct silicon block
            while(eFuseOffset >= 32)    // 256 Efuse bits = 32 bytes
            {
                eFuseOffset -= 32;      // 256 Efuse bits = 32 bytes
                SiBlockOffset++;
            }

            // The command word packs four fields, each masked to its slot: the byte offset inside
            // the block in bits 23..16, the block number in bits 15..12, the bit position in bits
            // 10..8, and the fixed low word 0x0001. For eFuseOffset 65 and bit 3, the loop leaves
            // offset 1 and block 2, which gives 0x01000001 | 0x00010000 | 0x00002000 | 0x00000300
            // = 0x01012301. A bitPosition above 7 or a block above 15 loses its high bits to the
            // masks.
            sromApiBlowEfuseByte = (AlgoBriteroPsoc6Constants.MXS40_SROMAPI_BLOW_FUSE_CODE | ((0x00FF0000 & (eFuseOffset << 16)) + (0x0000F000 & (SiBlockOffset << 12)) + (0x00000700 & (bitPosition << 8))));

            // As with ReadFuseByte, no parameter block is written first and the call word alone
            // carries the request.
            status = CallSromApi(SwdBriteroPsoc6Parameters, sromApiBlowEfuseByte, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out retData32Type1);

            // data32 carries the raw word of this one blow. ProgramEFuseByte passes it through, so
            // a caller sees only the word from the last bit blown.
            data32 = retData32Type1;

            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                status = BriteroPsoc6ErrorCode.L3_ERROR_BLOW_EFUSE_BYTE | status;
            }
            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, retData32Type1) != true)
            {
                // The bit may or may not be blown after this failure. This method does not read
                // the fuse back, and ReadVerifyEfuses is where the programmed values are checked.
                status = BriteroPsoc6ErrorCode.ERROR_BLOW_EFUSE_BYTE_SYSCALL_FAILURE;
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        // eFuse 64 to 127 for customer data
        public BriteroPsoc6ErrorCode ReadFuseCustomerDataSection(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out byte[] eFuseSection, out uint data32)
        {
            // The 64 result bytes are fuse bytes 64..127, which the ReadVerifyEfuses comparison
            // lines up with bytes 64..127 of the hex file's fuse section.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte data;

            // The size is a long only because it is used for the array length. Its value sets both
            // the array size and the index shift in the loop below.
            long eFusesSectionSize = 64;

            eFuseSection = new byte[eFusesSectionSize];
            data32 = 0;

            // Reads fuse bytes 64..127 into indexes 0..63. One failing byte ends the read, and the
            // result then holds only the bytes before it.
            for(uint i = 64; i < 128; i++)
            {
                // data32 is overwritten on each iteration, so it ends with the word from the last
                // fuse byte read, or from the failing one.
                status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, i, out data, out data32);

                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // A failure ORs the section code onto the ReadFuseByte code, which already
                    // holds L3_ERROR_READ_EFUSE_BYTE and any lower code.
                    status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_CUSTOMER_DATA_SECTION | status;
                    return status;
                }

                eFuseSection[i - 64] = data;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode CheckEFuseByteIsEmpty(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint byteAddr, out bool isEmpty, out uint data32)
        {
            // Reports through isEmpty, not through the status. A byte that is not empty still
            // returns ERROR_OK, and callers must test isEmpty to find it.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte DataToBeRead;

            isEmpty = false;
            data32 = 0;

            // On a read failure the status from ReadFuseByte is returned unchanged and isEmpty
            // stays false.
            status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, byteAddr, out DataToBeRead, out data32);

            if(status == BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // A fuse byte counts as empty only when all 8 bits are 0.
                if(DataToBeRead == 0)
                {
                    isEmpty = true;
                }

                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadSecureHash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out byte[] SecureHash, out uint data32)
        {
            // Reads 16 fuse bytes one SROM call at a time, in ascending address order, into
            // SecureHash[0..15].
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte DataToBeRead;

            SecureHash = new byte[16];
            data32 = 0;

            for(byte i = 0; i < 16; i++)
            {
                // The secure hash occupies fuse bytes 0x14..0x23, which is 20..35.
                status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_SECURE_HASH_ADDRESS + i, out DataToBeRead, out data32);

                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // A failure part way through returns the array with only the bytes read so far
                    // filled and the rest left at 0.
                    status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_SECUREHASH | status;
                    return status;
                }

                SecureHash[i] = DataToBeRead;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadHashZeros(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out byte[] HashZeros, out uint data32)
        {
            // The single byte is returned in a one-element array so ReadVerifyEfuses can index it
            // in the same way as the longer sections.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte DataToBeRead;

            HashZeros = new byte[1];
            data32 = 0;

            // Fuse byte 0x26 (38) holds the hash zeros value.
            status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_HASH_ZEROS_ADDRESS, out DataToBeRead, out data32);

            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // On failure HashZeros stays a one-element array holding 0, and the stage code is
                // ORed onto the read code.
                status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_HASHZEROS | status;
            }
            else
            {
                HashZeros[0] = DataToBeRead;
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadDeadAccessRestrict(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out byte[] DeadAccessRestrict, out uint data32)
        {
            // Reads two consecutive fuse bytes into DeadAccessRestrict[0] and [1]. The low address
            // lands at index 0.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte DataToBeRead;

            DeadAccessRestrict = new byte[2];
            data32 = 0;

            for(byte i = 0; i < 2; i++)
            {
                // DAR occupies fuse bytes 0x27..0x28.
                status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_DAR_ADDRESS + i, out DataToBeRead, out data32);

                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // Any bytes read before the failure stay in the array, which is still returned
                    // through the out parameter.
                    status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_DEADACCESSRESTRICT | status;
                    return status;
                }

                DeadAccessRestrict[i] = DataToBeRead;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadSecureAccessRestrict(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out byte[] SecureAccessRestrict, out uint data32)
        {
            // Reads the two SAR fuse bytes in the same way as the DAR read, with the lower address
            // at index 0.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte DataToBeRead;

            SecureAccessRestrict = new byte[2];
            data32 = 0;

            for(byte i = 0; i < 2; i++)
            {
                // SAR occupies fuse bytes 0x29..0x2A.
                status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_SAR_ADDRESS + i, out DataToBeRead, out data32);

                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_SECUREACCESSRESTRICT | status;
                    return status;
                }

                SecureAccessRestrict[i] = DataToBeRead;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadLifeCycleStage(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out byte[] LifeCycleStage, out uint data32)
        {
            // A single fuse read, returned in a one-element array to match the other section
            // readers.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte DataToBeRead;

            LifeCycleStage = new byte[1];
            data32 = 0;

            // The life cycle stage is fuse byte 0x2B (43).
            status = ReadFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_LIFE_CYCLE_ADDRESS, out DataToBeRead, out data32);

            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The stage code is ORed onto the ReadFuseByte code, so the level-3 and level-1
                // parts are kept.
                status = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_LIFECYCLESTAGE | status;
            }
            else
            {
                LifeCycleStage[0] = DataToBeRead;
                status = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode CheckeFuseIsEmpty(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out uint data32)
        {
            // Only the hash, hash zeros, SAR and DAR bytes are checked. The customer data and the
            // life cycle byte are not. The first non-empty byte ends the check.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // The checks run in a fixed order, 16 hash bytes, hash zeros, 2 SAR bytes and 2 DAR
            // bytes, which is at most 21 fuse reads. data32 ends with the word of the last read
            // made.
            bool IsEmpty = false;
            data32 = 0;

            // Read SecureHash
            for(byte i = 0; i < 16; i++)
            {
                status = CheckEFuseByteIsEmpty(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_SECURE_HASH_ADDRESS + i, out IsEmpty, out data32);
                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // A read failure and a non-empty byte give different codes. The first is ORed
                    // with the read code and the second stands alone.
                    status = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_WHILE_CHECKING_IF_EMPTY | status;
                    return status;
                }
                else
                {
                    if(IsEmpty != true)
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_ISNOT_EMPTY;
                        return status;
                    }
                }
            }

            // Unlike the loops, this single check does not return early. It sets status and then
            // skips the SAR and DAR checks through the else nesting.
            status = CheckEFuseByteIsEmpty(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_HASH_ZEROS_ADDRESS, out IsEmpty, out data32);
            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                status = BriteroPsoc6ErrorCode.ERROR_EFUSE_HASH_ZEROS_WHILE_CHECKING_IF_EMPTY | status;
            }
            else
            {
                if(IsEmpty != true)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_ZEROS_ISNOT_EMPTY;
                }
                else
                {
                    for(byte i = 0; i < 2; i++)
                    {
                        status = CheckEFuseByteIsEmpty(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_SAR_ADDRESS + i, out IsEmpty, out data32);
                        if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_ACCESS_RESTRICT_WHILE_CHECKING_IF_EMPTY | status;
                            return status;
                        }
                        else
                        {
                            if(IsEmpty != true)
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_ACCESS_RESTRICT_ISNOT_EMPTY;
                                return status;
                            }
                        }
                    }

                    for(byte i = 0; i < 2; i++)
                    {
                        status = CheckEFuseByteIsEmpty(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, AlgoBriteroPsoc6Constants.EFUSE_DAR_ADDRESS + i, out IsEmpty, out data32);
                        if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_EFUSE_DEAD_ACCESS_RESTRICT_WHILE_CHECKING_IF_EMPTY | status;
                            return status;
                        }
                        else
                        {
                            if(IsEmpty != true)
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_EFUSE_DEAD_ACCESS_RESTRICT_ISNOT_EMPTY;
                                return status;
                            }
                        }
                    }

                    // Reached only after all 21 bytes read back as 0.
                    status = BriteroPsoc6ErrorCode.ERROR_OK;
                }
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode FuseBytesToBits(byte[] dataBytes, long dataBytesSize, out byte[] dataBits)
        {
            // Produces one output entry per bit, each holding 0 or 1, so dataBits has 8 *
            // dataBytesSize entries. dataBytes must hold at least dataBytesSize bytes.
            dataBits = new byte[dataBytesSize * 8];

            uint ibits = 0;
            // The outer loop walks the bytes in order and ibits runs across all of them, so byte
            // 1's bit 0 lands at dataBits[8].
            for(uint ibyte = 0; ibyte < dataBytesSize; ibyte++)
            {
                for(byte i = 0; i < 8; i++)
                {
                    // Bits are emitted lowest first, so 0x05 becomes 1,0,1,0,0,0,0,0.
                    dataBits[ibits++] = (byte)((dataBytes[ibyte] >> i) & 1);
                }
            }

            // No input is checked, so the method can only return ERROR_OK. Bad sizes show up as
            // exceptions instead.
            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode FuseBitsToBytes(byte[] dataBits, long dataBytesSize, out byte[] dataBytes)
        {
            // The new array starts all zero, so only the 1 bits need to be ORed in. Bits
            // 1,0,1,0,0,0,0,0 give 0x05, which reverses FuseBytesToBits.
            dataBytes = new byte[dataBytesSize];

            uint ibits = 0;

            for(uint ibyte = 0; ibyte < dataBytesSize; ibyte++)
            {
                for(byte i = 0; i < 8; i++)
                {
                    // dataBits must hold 8 * dataBytesSize entries. Only an entry equal to 1 sets
                    // a bit, and any other value counts as 0.
                    if(dataBits[ibits++] == 1)
                    {
                        // Bit i of the byte comes from entry 8 * ibyte + i, in the same
                        // lowest-first order that FuseBytesToBits emits.
                        dataBytes[ibyte] = (byte)(dataBytes[ibyte] | (1 << i));
                    }
                }
            }

            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode GenerateHashOfFlashRegion(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out uint data32)
        {
            // Runs the hash SROM call and reads the result back from the scratch region. It fills
            // BriteroPsoc6Data.secureHash[0..15] and hashZeros, which ProgramEFuseSecurityData
            // later blows into fuses and ReadVerifyEfuses compares against. secureHash must hold
            // at least 16 bytes.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint retStatus = 0;

            uint sromApiGenerateHashOfFlashRegion;
            uint retData32 = 0;
            uint Data;
            uint retReadStatus = 0;

            data32 = 0;

            // The call ID is both written into scratch+0 and passed inline.
            retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, AlgoBriteroPsoc6Constants.MXS40_SROMAPI_GENERATE_HASH_CODE, false);
            if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
            {
                // A failed write returns before the SROM call, so secureHash and hashZeros keep
                // their earlier values.
                status = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_WRITEIO | GetLevel1ErrorCode(retStatus);
            }
            else
            {
                sromApiGenerateHashOfFlashRegion = AlgoBriteroPsoc6Constants.MXS40_SROMAPI_GENERATE_HASH_CODE;
                status = CallSromApi(SwdBriteroPsoc6Parameters, sromApiGenerateHashOfFlashRegion, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out retData32);

                // data32 is set before the status checks and holds the SROM word on every path
                // after the call.
                data32 = retData32;
                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_CALLSROMAPI | status;
                }
                else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, retData32) != true)
                {
                    // The hash words are not read on this path, so secureHash is left unchanged.
                    status = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_CALLSROMAPI_SYSCALL_FAILURE;
                }
                else
                {
                    // Hash length is 16 
                    for(byte i = 0; i < 4; i++)
                    {
                        // The 16-byte hash comes back as four little-endian words at
                        // scratch+4..+16. A word of 0x44332211 stores the bytes 11 22 33 44.
                        retReadStatus = ReadIO(SwdBriteroPsoc6Parameters, (uint)(BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + ((i + 1) * 4)), out Data);
                        if(retReadStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                        {
                            // secureHash may already be partly overwritten when a word read fails,
                            // since earlier words were stored as they arrived.
                            status = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_READ_HASH | GetLevel1ErrorCode(retReadStatus);
                            return status;
                        }
                        else
                        {
                            // The word is split low byte first. A read of 0x44332211 for i = 1
                            // stores 0x11, 0x22, 0x33 and 0x44 at indexes 4 to 7.
                            BriteroPsoc6Data.secureHash[(i * 4) + 0] = (byte)(Data & 0xFF);
                            BriteroPsoc6Data.secureHash[(i * 4) + 1] = (byte)((Data >> 8) & 0xFF);
                            BriteroPsoc6Data.secureHash[(i * 4) + 2] = (byte)((Data >> 16) & 0xFF);
                            BriteroPsoc6Data.secureHash[(i * 4) + 3] = (byte)((Data >> 24) & 0xFF);
                        }
                    }

                    // Only the low byte of the word at scratch+20 is kept as hash zeros.
                    retReadStatus = ReadIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 20, out Data);
                    if(retReadStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_READ_HASHZEROS | GetLevel1ErrorCode(retReadStatus);
                    }
                    else
                    {
                        // ERROR_OK is set only after both the hash and the hash zeros byte were
                        // read, so callers can use both fields together.
                        BriteroPsoc6Data.hashZeros = (byte)(Data & 0xFF);
                        status = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ProgramEFuseSecurityData(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, out uint data32)
        {

            // Blows the fuse groups in a fixed order: secure hash at 0x14, hash zeros at 0x26, DAR
            // at 0x27, SAR at 0x29, customer data at 64, and the life cycle byte at 43 last. The
            // first failure stops the sequence, and every group blown before it stays blown.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] eFuseSecureAccessRestrict = new byte[2];         // 2 bytes
            byte[] eFuseDeadAccessRestrict = new byte[2];           // 2 bytes
            byte[] eFuseCustomerData = new byte[64];                // 64 bytes
            byte eFuseLifeCycleStage = 0;                           // 1 byte
            // data32 is set by each sub-call in turn, so it reports the word of the last fuse bit
            // blown or attempted.
            data32 = 0;

            // eFuse Secure Hash [20:35] = 16 bytes  
            status = ProgramEFuseSector(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, 0x14, BriteroPsoc6Data.secureHash, out data32);
            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The hash stage code is ORed with the code from ProgramEFuseSector, which is the
                // BlowFuseBit code of the failing bit.
                status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_SECURE_HASH | status;
            }
            else
            {
                // Hash zeros at index 38
                status = ProgramEFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, 0x26, BriteroPsoc6Data.hashZeros, out data32);
                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_HASH_ZEROS | status;
                }
                else
                {
                    // FuseDeadAccessRestrict is 2 bytes, indexes 39/40
                    System.Array.Copy(BriteroPsoc6Data.eFuseSectionFromHexFileInBytes, 0x27, eFuseDeadAccessRestrict, 0, eFuseDeadAccessRestrict.Length);
                    status = ProgramEFuseSector(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, 0x27, eFuseDeadAccessRestrict, out data32);
                    if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        // This code stands alone. The lower code from ProgramEFuseSector is not
                        // ORed in on this path.
                        status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_DEAD_ACCESS_RESTRICT;
                    }
                    else
                    {
                        // FuseSecureAccessRestrict is 2 bytes, indexes 41/42
                        System.Array.Copy(BriteroPsoc6Data.eFuseSectionFromHexFileInBytes, 0x29, eFuseSecureAccessRestrict, 0, eFuseSecureAccessRestrict.Length);
                        status = ProgramEFuseSector(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, 0x29, eFuseSecureAccessRestrict, out data32);
                        if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_SECURE_ACCESS_RESTRICT;
                        }
                        else
                        {
                            // Customer data is 64 bytes, starting at index 64
                            System.Array.Copy(BriteroPsoc6Data.eFuseSectionFromHexFileInBytes, 64, eFuseCustomerData, 0, eFuseCustomerData.Length);
                            status = ProgramEFuseSector(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, 64, eFuseCustomerData, out data32);
                            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_CUSTOMER_DATA;
                            }
                            else
                            {
                                // Life cycle stage at index 43
                                eFuseLifeCycleStage = BriteroPsoc6Data.eFuseSectionFromHexFileInBytes[43];
                                // 43 is 0x2B, the life cycle fuse offset that ReadLifeCycleStage
                                // reads and ReadVerifyEfuses checks.
                                status = ProgramEFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, (byte)43, eFuseLifeCycleStage, out data32);
                                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_LIFE_CYCLE_STAGE;
                                }
                                else
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_OK;
                                }
                            }
                        }
                    }
                }
            }
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ProgramEFuseSector(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, byte eFuseOffset, byte[] eFuseData, out uint data32)
        {

            // Blows the bytes of eFuseData into consecutive fuse bytes from eFuseOffset. Offset
            // 0x27 with 2 bytes programs fuse bytes 0x27 and 0x28.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            data32 = 0;

            // The index is a byte, so eFuseData must stay under 256 bytes. eFuseOffset + i is also
            // cut to a byte.
            for(byte i = 0; i < eFuseData.Length; i++)
            {
                // Each byte blows only its 1 bits. Bytes that are 0 make no SROM call at all, so a
                // section of all zeros leaves data32 at 0.
                status = ProgramEFuseByte(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, (byte)(eFuseOffset + i), eFuseData[i], out data32);
                if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    // The failing byte's code is returned unchanged, with no stage code added. The
                    // caller adds its own.
                    return status;
                }
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ProgramEFuseByte(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, byte eFuseOffset, byte eFusedata, out uint data32)
        {
            // Maps one data byte to BlowFuseBit calls, one per set bit. For 0x05 it blows bit 0
            // and then bit 2 at the same fuse offset.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            data32 = 0;

            // Only the bits set to 1 are blown, lowest bit first. A zero byte makes no call at
            // all. A fuse bit cannot be cleared, so a failure part way through leaves the earlier
            // bits blown.
            for(byte bitPosition = 0; bitPosition < 8; bitPosition++)
            {
                // if eFuseData has bit set - i.e. needs to be programmed...
                if(((eFusedata >> bitPosition) & 1) == 1)
                {
                    // The byte offset is widened to uint, so BlowFuseBit can split it into a block
                    // and an in-block offset. bitPosition never exceeds 7 here, so its mask never
                    // drops bits.
                    status = BlowFuseBit(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, eFuseOffset, bitPosition, out data32);
                    if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        return status;
                    }
                }
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ReadVerifyEfuses(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data SwdBriteroPsoc6Data, AlgoBriteroPsoc6Helper SwdBriteroPsoc6Helper, out uint data32)
        {
            // Reads each fuse group back and compares it with what was meant to be programmed. The
            // hash and hash zeros are checked against the values in SwdBriteroPsoc6Data from
            // GenerateHashOfFlashRegion, and DAR, SAR, customer data and life cycle against the
            // hex file bytes. The order matches ProgramEFuseSecurityData.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] efuseSection = new byte[64];

            byte[] efuseLifeCycle = new byte[1];
            byte[] eFuseDeadAccessRestrict = new byte[2];
            byte[] eFuseSecureAccessRestrict = new byte[2];
            byte[] eFuseSecureHash = new byte[16];
            byte[] hashZeros = new byte[1];

            data32 = 0;


            //secureHash
            status = ReadSecureHash(SwdBriteroPsoc6Parameters, SwdBriteroPsoc6Data, out eFuseSecureHash, out data32);
            if(status == BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The checks stop at the first mismatch or read failure. The chip* copies are
                // filled only for fields that matched before that point.
                if(SwdBriteroPsoc6Helper.CompareArrays(SwdBriteroPsoc6Data.secureHash, eFuseSecureHash) == false)
                {
                    // A mismatch returns a code with no level-1 part, because every read succeeded
                    // and only the values differ.
                    status = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_SECURE_HASH;
                }
                else
                {
                    // The copy is taken from the expected hash, which at this point equals what
                    // was read back.
                    System.Array.Copy(SwdBriteroPsoc6Data.secureHash, 0, SwdBriteroPsoc6Data.chipEfuseSecureHash, 0, SwdBriteroPsoc6Data.secureHash.Length);

                    status = ReadHashZeros(SwdBriteroPsoc6Parameters, SwdBriteroPsoc6Data, out hashZeros, out data32);
                    if(status == BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        // The hash zeros byte must match exactly, unlike the life cycle byte
                        // below, which only needs its requested bits present.
                        if(SwdBriteroPsoc6Data.hashZeros != hashZeros[0])
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_HASH_ZERO;
                        }
                        else
                        {
                            SwdBriteroPsoc6Data.chipEfuseHashZeros[0] = SwdBriteroPsoc6Data.hashZeros;

                            // dead access restrict
                            status = ReadDeadAccessRestrict(SwdBriteroPsoc6Parameters, SwdBriteroPsoc6Data, out eFuseDeadAccessRestrict, out data32);
                            if(status == BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                // The arguments are the read array, the hex file section, 0, 0x27
                                // and 2. The offset and count are the ones
                                // ProgramEFuseSecurityData used when it copied DAR out of the same
                                // section.
                                if(SwdBriteroPsoc6Helper.CompareArrays(eFuseDeadAccessRestrict, SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes, 0, 0x27, 2) == false)
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_DAR;
                                }
                                else
                                {
                                    SwdBriteroPsoc6Data.chipEfuseDAR[0] = eFuseDeadAccessRestrict[0];
                                    SwdBriteroPsoc6Data.chipEfuseDAR[1] = eFuseDeadAccessRestrict[1];

                                    // secure access restrict
                                    status = ReadSecureAccessRestrict(SwdBriteroPsoc6Parameters, SwdBriteroPsoc6Data, out eFuseSecureAccessRestrict, out data32);
                                    if(status == BriteroPsoc6ErrorCode.ERROR_OK)
                                    {
                                        // SAR is checked against section offset 0x29 with count 2,
                                        // again matching the programming step's copy.
                                        if(SwdBriteroPsoc6Helper.CompareArrays(eFuseSecureAccessRestrict, SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes, 0, 0x29, 2) == false)
                                        {
                                            status = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_SAR;
                                        }
                                        else
                                        {
                                            SwdBriteroPsoc6Data.chipEfuseSAR[0] = eFuseSecureAccessRestrict[0];
                                            SwdBriteroPsoc6Data.chipEfuseSAR[1] = eFuseSecureAccessRestrict[1];

                                            status = ReadFuseCustomerDataSection(SwdBriteroPsoc6Parameters, SwdBriteroPsoc6Data, out efuseSection, out data32);
                                            if(status == BriteroPsoc6ErrorCode.ERROR_OK)
                                            {
                                                // The whole 64-byte customer block is compared
                                                // against section offset 64.
                                                if(SwdBriteroPsoc6Helper.CompareArrays(efuseSection, SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes, 0, 64, 64) == false)
                                                {
                                                    status = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_CUSTOMER_DATA;
                                                }
                                                else
                                                {
                                                    // the life cycle eFuse must have the bits set that we programmed
                                                    status = ReadLifeCycleStage(SwdBriteroPsoc6Parameters, SwdBriteroPsoc6Data, out efuseLifeCycle, out data32);
                                                    if(status == BriteroPsoc6ErrorCode.ERROR_OK)
                                                    {
                                                        // The requested life cycle value is taken from
                                                        // section index 0x2B, the same byte
                                                        // ProgramEFuseSecurityData blew at offset 43.
                                                        byte lifeCycleCustomerData0 = SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes[0x2B];
                                                        // A fuse that was already set may carry more bits
                                                        // than were requested, so only the requested bits
                                                        // must all be present. A stored 0x07 matches a
                                                        // request of 0x05.
                                                        if((efuseLifeCycle[0] & lifeCycleCustomerData0) != lifeCycleCustomerData0)
                                                        {
                                                            status = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_LIFE_CYCLE_STAGE;
                                                        }
                                                        else
                                                        {
                                                            // The stored copy is the chip's value, which may
                                                            // hold more bits than were requested.
                                                            SwdBriteroPsoc6Data.chipEfuseLifeCycle[0] = efuseLifeCycle[0];
                                                            status = BriteroPsoc6ErrorCode.ERROR_OK;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode PutModuleInUnusableState(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint mainFlashSize, uint mainFlashRowSize, uint mainFlashRowsPerSector, uint workFlashSize, uint workFlashRowSize)
        {
            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode SendRotCmdOrProvCmd(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, byte[] Data, uint Code, uint Cmd, out uint data32)
        {
            // Sends a ROT command when Cmd is 0 and a provisioning command otherwise. It builds
            // the command block in the scratch region, runs the SROM call on that block, and on
            // success reads the reply. A ROT reply is stored as text in BriteroPsoc6JwtDevResp,
            // while the provisioning path reads back only the status word.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint retStatus = 0;
            data32 = 0;
            byte[] dataToWrite;
            byte[] devRespBuf;
            byte[] devRespBufCorrectSize;

            // Only the payload length is compared with the region size. The 12-byte header and the
            // up to 3 pad bytes written below are not counted.
            if(Data.Length > BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddressSize)
            {
                // The size check happens before any SWD traffic, so an oversized payload leaves
                // the device untouched.
                if(Cmd == 0)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_SEND_ROT_CMD_EXCEEDED_MAX_SIZE;
                }
                else 
                {
                    status = BriteroPsoc6ErrorCode.ERROR_SEND_PROV_CMD_EXCEEDED_MAX_SIZE;
                }
            }
            else
            {
                // Cmd sits in bits 16 and up of the command word. A Cmd of 0 selects the ROT path
                // throughout this method, and any other value selects the provisioning path.
                uint sromApiCmd = Code | (Cmd << 16);

                // This word goes into scratch+0, but the SROM call below passes the scratch
                // address itself as the call word, so the SROM takes the command from this
                // location.
                retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, sromApiCmd, false);
                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                {
                    if(Cmd == 0)
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_SEND_ROT_CMD_SRAM_SCRATCH_00 | GetLevel1ErrorCode(retStatus);
                    }
                    else 
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_SEND_PROV_CMD_SRAM_SCRATCH_00 | GetLevel1ErrorCode(retStatus);
                    }
                }
                else
                {
                    // The layout in SRAM is: scratch+0 holds the command word, scratch+4 holds a
                    // pointer to scratch+8, scratch+8 holds the payload length plus 4, and the
                    // payload starts at scratch+12.
                    uint scratch2 = BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 8;
                    // scratch+4 is set to point at scratch+8. The ROT reply read below starts by
                    // reading this same word back.
                    retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, scratch2, false);
                    if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                    {
                        if(Cmd == 0)
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_SEND_ROT_CMD_SRAM_SCRATCH_04 | GetLevel1ErrorCode(retStatus);
                        }
                        else
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_SEND_PROV_CMD_SRAM_SCRATCH_04 | GetLevel1ErrorCode(retStatus);
                        }
                    }
                    else
                    {                     
                        uint dataLen = (uint)Data.Length;

                        // The length word counts the payload plus 4 bytes, so a 10-byte payload is
                        // announced as 14.
                        retStatus = WriteIO(SwdBriteroPsoc6Parameters, scratch2, dataLen + 0x04, false);

                        if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                        {
                            if(Cmd == 0)
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_SEND_ROT_CMD_SRAM_SCRATCH2_00 | GetLevel1ErrorCode(retStatus);
                            }
                            else
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_SEND_PROV_CMD_SRAM_SCRATCH2_00 | GetLevel1ErrorCode(retStatus);
                            }
                        }
                        else
                        {
                            // The payload is rounded up to whole words and zero-padded. A 10-byte
                            // payload has remainder 2, so 12 bytes go out as three little-endian
                            // words at scratch+12, +16 and +20.
                            byte remainder = (byte)(dataLen % 4);
                            if(remainder != 0) // need to take into account the pad bytes
                            {
                                // For a 10-byte payload, 10 + 4 - 2 = 12 bytes are allocated. A
                                // payload of exact words gets no padding.
                                dataToWrite = new byte[dataLen + 4 - remainder];
                            }
                            else //fall within the 4 bytes boundary
                            {
                                dataToWrite = new byte[dataLen];
                            }

                            // copy the data passed into a new arry with correct size
                            Array.Copy(Data, dataToWrite, Data.Length);

                            for(uint ibytes = 0; ibytes < dataToWrite.Length; ibytes += 4)
                            {
                                // Bytes are packed little-endian, so 0x11, 0x22, 0x33, 0x44 form
                                // the word 0x44332211, as in ProgramFlash.
                                uint tempData = ((uint)dataToWrite[ibytes + 3] << 24) + ((uint)dataToWrite[ibytes + 2] << 16) + ((uint)dataToWrite[ibytes + 1] << 8) + (uint)dataToWrite[ibytes];

                                // scratch2 + 0x04 + ibytes is scratch+12 for the first word, so
                                // the payload sits right after the length word.
                                retStatus = WriteIO(SwdBriteroPsoc6Parameters, scratch2 + 0x04 + ibytes, tempData, false);
                                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                {
                                    if(Cmd == 0)
                                    {
                                        status = BriteroPsoc6ErrorCode.ERROR_SEND_ROT_CMD_SRAM_SCRATCH2_04 | GetLevel1ErrorCode(retStatus);
                                    }
                                    else 
                                    {
                                        status = BriteroPsoc6ErrorCode.ERROR_SEND_PROV_CMD_SRAM_SCRATCH2_04 | GetLevel1ErrorCode(retStatus);
                                    }
                                    return status;
                                }
                            }

                            uint sromApiRot = 0;

                            // This call passes true as the debug flag, unlike the flash and fuse
                            // calls, which pass false.
                            status = CallSromApi(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, true, out sromApiRot);

                            // data32 holds the SROM word on all paths after the call, including
                            // the later reply-read failures.
                            data32 = sromApiRot;

                            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                if(Cmd == 0)
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_SEND_ROT_CMD_SROM_API | status;
                                }
                                else
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_SEND_PROV_CMD_SROM_API | status;
                                }
                            }
                            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, sromApiRot) != true)
                            {
                                if(Cmd == 0)
                                {
                                    // A syscall failure uses a separate code per path and carries
                                    // no level-1 part.
                                    status = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_SYSCALL_FAILURE;
                                }
                                else
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_PROV_CMD_SYSCALL_FAILURE;
                                }
                            }
                            else
                            {
                                // read the response from the device
                                if(Cmd == 0)
                                {
                                    uint devResponse_address = 0;
                                    uint devResponse_numberBytes = 0;
                                    uint devResponse_address_read = 0;

                                    // The device reply is reached through two levels of pointers.
                                    // scratch+4 points to a header whose first word is the byte
                                    // count and whose second word points to the reply bytes.
                                    retStatus = ReadIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x04, out devResponse_address);           // scratchpad 2 points to the dev response
                                    if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                    {
                                        status = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_READ_SCRATCH2_ADDRESS_FROM_RESPONSE | GetLevel1ErrorCode(retStatus);
                                        return status;
                                    }
                                    else
                                    {
                                        // The count read here sets the size of the reply buffer,
                                        // so a large value leads to a large allocation and many
                                        // word reads.
                                        retStatus = ReadIO(SwdBriteroPsoc6Parameters, devResponse_address, out devResponse_numberBytes);												                                        // first 32 bits of dev response has the number of bytes 
                                        if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                        {
                                            status = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_READ_NUMBER_OF_BYTES_FROM_RESPONSE | GetLevel1ErrorCode(retStatus);
                                            return status;
                                        }
                                        else
                                        {
                                            retStatus = ReadIO(SwdBriteroPsoc6Parameters, devResponse_address + 0x04, out devResponse_address_read);				// second 32 bits of dev response is a pointer to where it reads the actual response 
                                            if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                            {
                                                status = BriteroPsoc6ErrorCode.ERROR_ROT_CMD_READ_ADDRESS_FROM_RESPONSE | GetLevel1ErrorCode(retStatus);
                                                return status;
                                            }
                                            else
                                            {
                                                // Reads are done in whole words, so a 7-byte reply
                                                // is fetched as two words into 8 bytes, and only the
                                                // first 7 are kept.
                                                byte remainder2 = (byte)(devResponse_numberBytes % 4);
                                                if(remainder2 != 0) // need to take into account the pad bytes
                                                {
                                                    // Seven bytes give remainder 3, so the buffer is 7 +
                                                    // 4 - 3 = 8 bytes and two words are read.
                                                    devRespBuf = new byte[devResponse_numberBytes + 4 - remainder2];
                                                }
                                                else //fall within the 4 bytes boundary
                                                {
                                                    devRespBuf = new byte[devResponse_numberBytes];
                                                }

                                                for(uint ibytes = 0; ibytes < devRespBuf.Length; ibytes += 4)
                                                {
                                                    uint readData32 = 0;
                                                    // Words are read from successive addresses after the
                                                    // reply pointer, one SWD read for every 4 bytes of
                                                    // the buffer.
                                                    retStatus = ReadIO(SwdBriteroPsoc6Parameters, devResponse_address_read + ibytes, out readData32);
                                                    if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                                    {
                                                        status = BriteroPsoc6ErrorCode.ERROR_READ_DEV_RESPONSE | GetLevel1ErrorCode(retStatus);
                                                        return status;
                                                    }
                                                    else
                                                    {
                                                        // Each word is unpacked low byte first, mirroring
                                                        // the packing used when the payload was sent.
                                                        devRespBuf[ibytes + 3] = (byte)((readData32 & 0xFF000000) >> 24);
                                                        devRespBuf[ibytes + 2] = (byte)((readData32 & 0x00FF0000) >> 16);
                                                        devRespBuf[ibytes + 1] = (byte)((readData32 & 0x0000FF00) >> 8);
                                                        devRespBuf[ibytes] = (byte)(readData32 & 0x000000FF);
                                                    }
                                                }

                                                // Only the first devResponse_numberBytes bytes are
                                                // kept, so the pad bytes read with the last word are
                                                // dropped.
                                                devRespBufCorrectSize = new byte[devResponse_numberBytes];
                                                Array.Copy(devRespBuf, devRespBufCorrectSize, devRespBufCorrectSize.Length);

                                                // The reply is decoded as ASCII, so any byte above
                                                // 0x7F comes out as '?'.
                                                BriteroPsoc6Data.BriteroPsoc6JwtDevResp = Encoding.ASCII.GetString(devRespBufCorrectSize);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    uint sromApiProv = 0;

                                    // On the provisioning path only the status word is read back.
                                    // Its value is not tested, and only the read itself can fail.
                                    retStatus = ReadIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, out sromApiProv);
                                    if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                    {
                                        status = BriteroPsoc6ErrorCode.ERROR_PROV_CMD_READ_RESPONSE_STATUS | GetLevel1ErrorCode(retStatus);
                                        return status;
                                    }
                                }

                                // Both the ROT and the provisioning paths reach this line only
                                // when every reply read succeeded.
                                status = BriteroPsoc6ErrorCode.ERROR_OK;
                            }
                        }

                    }
                }
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode SendRegionHash(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, uint Address, uint Code, uint Size, out byte[] Hash, out uint data32)
        {
            // Writes a four-word block, with Code at scratch+0, a pointer to scratch+8 at
            // scratch+4, Size at scratch+8 and Address at scratch+12, and runs the SROM call on
            // it. Unless Code marks the command as having no reply, the reply bytes are then read
            // back into Hash.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint retStatus = 0;

            // This array is returned unchanged on every path that does not read a device reply.
            Hash = new byte[Size];

            data32 = 0;

            // Code is written unchanged, with no Cmd field ORed in, unlike SendRotCmdOrProvCmd.
            retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, Code, false);
            if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
            {
                status = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH_00 | GetLevel1ErrorCode(retStatus);
            }
            else
            {
                uint scratch2 = BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 8;
                // The pointer at scratch+4 is the one the reply path later reads back from the
                // same location.
                retStatus = WriteIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, scratch2, false);
                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH_04 | GetLevel1ErrorCode(retStatus);
                }
                else
                {

                    // The region descriptor is written as scratch+8 = Size and scratch+12 =
                    // Address, and scratch+4 points to it.
                    retStatus = WriteIO(SwdBriteroPsoc6Parameters, scratch2, Size, false);
                    if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH2 | GetLevel1ErrorCode(retStatus);
                    }
                    else
                    {
                        // Address is the start of the region to hash and Size its length in bytes.
                        // Both are sent as given, with no alignment or range check.
                        retStatus = WriteIO(SwdBriteroPsoc6Parameters, scratch2 + 0x04, Address, false);
                        if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                        {
                            status = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH2_04 | GetLevel1ErrorCode(retStatus);
                        }
                        else
                        {
                            uint sromApiRegionHash;

                            // The debug flag is true here, as in the ROT and provisioning calls.
                            status = CallSromApi(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, true, out sromApiRegionHash);

                            // data32 is set before the status checks, so the caller sees the SROM
                            // word even when a later step fails.
                            data32 = sromApiRegionHash;

                            if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SROM_API | status;
                            }
                            else if(IsSystemCallStatusSuccess(SwdBriteroPsoc6Parameters, sromApiRegionHash) != true)
                            {
                                status = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_SYSCALL_FAILURE;
                            }
                            else
                            {
                                // read the response from the device
                                uint sromApiTmpRegionHash = 0;
                                // The word is only read, and the method goes on as long as the
                                // read itself succeeds.
                                retStatus = ReadIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, out sromApiTmpRegionHash);
                                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                {
                                    status = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_RESPONSE_STATUS | GetLevel1ErrorCode(retStatus);
                                }
                                else  // successfully read sromApiCmd
                                {
                                    // When bits 15..8 of Code are 0xFF, the method succeeds
                                    // without reading a reply. Hash then stays the zero-filled
                                    // array of Size bytes created at entry. ProcessEntranceExam
                                    // always builds commands of this form.
                                    if((Code & 0xFF00) >> 8 == 0xFF)     // checks if the command is regionhash replied by JWT of entranceexam "reply_regionhash"
                                    {
                                        status = BriteroPsoc6ErrorCode.ERROR_OK;
                                    }
                                    else
                                    {
                                        // get status
                                        uint devResponse_address = 0;
                                        uint devResponse_numberBytes = 0;
                                        uint devResponse_address_read = 0;

                                        // From here the reply is read in the same pointer, count,
                                        // pointer and words sequence as the ROT path of
                                        // SendRotCmdOrProvCmd, with region-hash error codes.
                                        retStatus = ReadIO(SwdBriteroPsoc6Parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 0x04, out devResponse_address);           // scratchpad 2 points to the dev response
                                        if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                        {
                                            status = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_SCRATCH2_ADDRESS_FROM_RESPONSE | GetLevel1ErrorCode(retStatus);
                                            return status;
                                        }
                                        else
                                        {
                                            retStatus = ReadIO(SwdBriteroPsoc6Parameters, devResponse_address, out devResponse_numberBytes);												                                        // first 32 bits of dev response has the number of bytes 
                                            if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                            {
                                                status = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_NUMBER_OF_BYTES_FROM_RESPONSE | GetLevel1ErrorCode(retStatus);
                                                return status;
                                            }
                                            else
                                            {
                                                retStatus = ReadIO(SwdBriteroPsoc6Parameters, devResponse_address + 0x04, out devResponse_address_read);				// second 32 bits of dev response is a pointer to where it reads the actual response 
                                                if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                                {
                                                    status = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_ADDRESS_FROM_RESPONSE | GetLevel1ErrorCode(retStatus);
                                                    return status;
                                                }
                                                else
                                                {

                                                    byte[] devRespBuf;

                                                    // As in the ROT reply, a byte count that is not a
                                                    // multiple of 4 is rounded up for the word reads,
                                                    // and then exactly devResponse_numberBytes bytes are
                                                    // copied out.
                                                    byte remainder = (byte)(devResponse_numberBytes % 4);
                                                    if(remainder != 0) // need to take into account the pad bytes
                                                    {
                                                        // A byte count that is not a multiple of 4 is
                                                        // rounded up, for example 30 bytes become a 32-byte
                                                        // buffer of 8 words.
                                                        devRespBuf = new byte[devResponse_numberBytes + 4 - remainder];
                                                    }
                                                    else //fall within the 4 bytes boundary
                                                    {
                                                        devRespBuf = new byte[devResponse_numberBytes];
                                                    }

                                                    for(uint ibytes = 0; ibytes < devRespBuf.Length; ibytes += 4)
                                                    {
                                                        uint readData32 = 0;
                                                        retStatus = ReadIO(SwdBriteroPsoc6Parameters, devResponse_address_read + ibytes, out readData32);
                                                        if(retStatus != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                                                        {
                                                            status = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_RESPONSE | GetLevel1ErrorCode(retStatus);
                                                            return status;
                                                        }
                                                        else
                                                        {
                                                            // Dev Response forms the Hash that is returned to caller
                                                            devRespBuf[ibytes + 3] = (byte)((readData32 & 0xFF000000) >> 24);
                                                            devRespBuf[ibytes + 2] = (byte)((readData32 & 0x00FF0000) >> 16);
                                                            devRespBuf[ibytes + 1] = (byte)((readData32 & 0x0000FF00) >> 8);
                                                            devRespBuf[ibytes] = (byte)(readData32 & 0x000000FF);
                                                        }
                                                    }

                                                    // Hash is replaced by a new array sized to the
                                                    // device's count, so its length can differ from the
                                                    // Size requested.
                                                    Hash = new byte[devResponse_numberBytes];
                                                    Array.Copy(devRespBuf, Hash, devResponse_numberBytes);
                                                }
                                            }
                                        }

                                        // ERROR_OK is set only when no reply read failed, since
                                        // every failure above has already returned.
                                        status = BriteroPsoc6ErrorCode.ERROR_OK;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode GetPartialContentsOfEntranceExam(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Helper BriteroPsoc6Helper, string payloadString)
        {
            // Decodes the base64url payload as ASCII JSON and reads type, parameter_region,
            // parameter_region_size and ipc_address into BriteroPsoc6Data. Invalid JSON makes
            // JObject.Parse throw, and a value that is not hex makes uint.Parse throw. Neither
            // exception is caught here.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] entranceExamBytes = BriteroPsoc6Helper.base64urldecode(payloadString);
            string entranceExamStr = System.Text.Encoding.ASCII.GetString(entranceExamBytes);

            // Validate the input as a JobFile.  The job file must have the proper format and all values set correctly
            JObject jobparams = JObject.Parse(entranceExamStr);

            // A missing type and a wrong type are reported with different codes. The comparison
            // ignores case.
            string deviceType = (string)jobparams["type"];
            if(deviceType != null)
            {
                // Any other value, such as "ENTRANCE", gives the incorrect-type code. The fields
                // below are not read, so BriteroPsoc6Data keeps its earlier values.
                if(deviceType.Equals("ENTRANCE_EXAM", System.StringComparison.OrdinalIgnoreCase) != true)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT;
                    goto errorreturn;
                }
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT;
                goto errorreturn;
            }

            string sParameterRegionAddress = (string)jobparams["parameter_region"];
            if(sParameterRegionAddress != null)
            {
                if(sParameterRegionAddress.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                {
                    sParameterRegionAddress = sParameterRegionAddress.Substring(2);
                }

                // "0x08001000" and "08001000" both parse to 0x08001000, because the prefix has
                // been removed above.
                uint parameterRegionAddress = uint.Parse(sParameterRegionAddress, System.Globalization.NumberStyles.HexNumber);

                // This address and the size below feed every later SROM call in this class, so
                // this method must run before them.
                BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress = (uint)parameterRegionAddress;
            }
            else
            {
                Console.WriteLine(" parameter_region == null  ");
                status = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_ABSENT;
                goto errorreturn;
            }

            string sParamRegionSize = (string)jobparams["parameter_region_size"];
            if(sParamRegionSize != null)
            {
                if(sParamRegionSize.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                {
                    sParamRegionSize = sParamRegionSize.Substring(2);
                }

                uint paramRegionSize = uint.Parse(sParamRegionSize, System.Globalization.NumberStyles.HexNumber);

                // This size is the limit SendRotCmdOrProvCmd checks payload lengths against.
                BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddressSize = (uint)paramRegionSize;                            // maximum size for EntranceExam parameters, get this from JWT
            }
            else
            {
                Console.WriteLine(" parameter_region_size == null  ");
                status = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_SIZE_ABSENT;
                goto errorreturn;
            }


            // If ipc_address is not passed in, then set it to:  BriteroPsoc6Data.AddressMemBaseIpc + 64
            string ipcAddress = (string)jobparams["ipc_address"];
            if(ipcAddress != null)
            {
                if(ipcAddress.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                {
                    ipcAddress = ipcAddress.Substring(2);
                }

                uint ipcStructAddress = uint.Parse(ipcAddress, System.Globalization.NumberStyles.HexNumber);

                // When ipc_address is present, its value replaces any earlier one. The address is
                // parsed the same way as the other hex fields.
                BriteroPsoc6Data.BriteroPsoc6IpcStructureAddress = (uint)ipcStructAddress;
            }
            else
            {
                Console.WriteLine(" ipc_address == null  ");
                // Without an ipc_address in the token, the structure address falls back to 64
                // bytes past the IPC base.
                BriteroPsoc6Data.BriteroPsoc6IpcStructureAddress = BriteroPsoc6Data.AddressMemBaseIpc + 64;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
        // Every early exit jumps here with its own status, so a failure partway through leaves the
        // fields set before it already stored.
        errorreturn:
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ProcessEntranceExam(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Helper BriteroPsoc6Helper, string payloadString, out uint data32)
        {
            // Decodes the same kind of payload, checks its type, then runs each ahb_reads entry as
            // a masked register compare and each region_hashes entry as a SendRegionHash call. The
            // first failure in either list stops the exam. A missing list is skipped, not
            // reported.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] entranceExamBytes = BriteroPsoc6Helper.base64urldecode(payloadString);
            string entranceExamStr = System.Text.Encoding.ASCII.GetString(entranceExamBytes);
            uint swdErrorCode = 0;
            data32 = 0;

            // Validate the input as a JobFile.  The job file must have the proper format and all values set correctly
            JObject jobparams = JObject.Parse(entranceExamStr);

            string deviceType = (string)jobparams["type"];
            if(deviceType != null)
            {
                if(deviceType.Equals("ENTRANCE_EXAM", System.StringComparison.OrdinalIgnoreCase) != true)
                {
                    status = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT;
                    goto errorreturn;
                }
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT;
                goto errorreturn;
            }

            // Process ahb_reads
            JArray gotAhbReads = (JArray)jobparams["ahb_reads"];
            // With ahb_reads absent, the cast yields null and the register checks are skipped, so
            // a token with neither list passes.
            if(gotAhbReads != null)
            {
                // Entries are processed in array order. An earlier entry's register read happens
                // before a later entry's fields are checked, so a malformed later entry still
                // fails after those reads.
                foreach (JObject OneAhbReadInArray in gotAhbReads)
                {
                    uint tHexValueData32InAhbReads = 0;
                    uint gAddress = 0;
                    uint gMask = 0;
                    uint gValue = 0;

                    // Assign Address
                    string sAddress = (string)OneAhbReadInArray.GetValue("address");
                    if(sAddress != null)
                    {
                        if(sAddress.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sAddress = sAddress.Substring(2);
                        }

                        // NumberStyles.HexNumber does not accept a "0x" prefix, which is why it is
                        // stripped first. A non-hex or over-long string makes uint.Parse throw,
                        // and nothing in this method catches it.
                        gAddress = uint.Parse(sAddress, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_AHBREADS_ADDRESS_NULL;
                        goto errorreturn;
                    }

                    // Assign Mask
                    string sMask = (string)OneAhbReadInArray.GetValue("mask");
                    if(sMask != null)
                    {
                        if(sMask.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sMask = sMask.Substring(2);
                        }

                        // A mask of 0 makes the compare below pass for any value read.
                        gMask = uint.Parse(sMask, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = status = BriteroPsoc6ErrorCode.ERROR_AHBREADS_MASK_NULL;
                        goto errorreturn;
                    }

                    // Assign Value
                    string sValue = (string)OneAhbReadInArray.GetValue("value");
                    if(sValue != null)
                    {
                        if(sValue.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sValue = sValue.Substring(2);
                        }

                        gValue = uint.Parse(sValue, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = status = BriteroPsoc6ErrorCode.ERROR_AHBREADS_VALUE_NULL;
                        goto errorreturn;
                    }

                    // Now, read the address
                    swdErrorCode = ReadIO(SwdBriteroPsoc6Parameters, gAddress, out tHexValueData32InAhbReads);
                    if(swdErrorCode != (uint)DataIO.Errors.SwdErrorCode.SWD_OK)
                    {
                        Console.WriteLine(" ReadIO - error: Status={0} -  uiData32: 0x{1:X8} ", swdErrorCode, tHexValueData32InAhbReads);
                        // The stage code is ORed with the level-1 code of the read failure.
                        status = BriteroPsoc6ErrorCode.ERROR_READING_AHBREADS | GetLevel1ErrorCode(swdErrorCode);
                        goto errorreturn;
                    }
                    else
                    {
                        // Only the bits set in the mask are compared. A read of 0x12345678 with
                        // mask 0x0000FF00 and value 0x00005600 passes.
                        if((tHexValueData32InAhbReads & gMask) != (gValue & gMask))
                        {
                            Console.WriteLine(" Entrance Exam - Compare error: Expected: 0x{0:X8} -  actual 0x{1:X8} - mask: 0x{2:X8} ", gValue, tHexValueData32InAhbReads, gMask);
                            // A compare mismatch returns a code with no level-1 part, because the
                            // read itself succeeded.
                            status = BriteroPsoc6ErrorCode.ERROR_VERIFYING_AHBREADS;
                            goto errorreturn;
                        }
                    }
                }
            }

            // Process region_hashes
            JArray gotRegionHashes = (JArray)jobparams["region_hashes"];
            // With region_hashes absent, the exam succeeds once the ahb_reads checks have passed.
            if(gotRegionHashes != null)
            {
                foreach (JObject OneRegioHashInArray in gotRegionHashes)
                {
                    uint gAddress = 0;
                    uint gSize = 0;
                    uint gHashId = 0;
                    uint gValue = 0;
                    byte[] gHash;


                    // Assign gAddress
                    string sAddress = (string)OneRegioHashInArray.GetValue("address");
                    if(sAddress != null)
                    {
                        if(sAddress.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sAddress = sAddress.Substring(2);
                        }

                        gAddress = uint.Parse(sAddress, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_ADDRESS_NULL;
                        goto errorreturn;
                    }

                    // Assign gSize
                    string sSize = (string)OneRegioHashInArray.GetValue("size");
                    if(sSize != null)
                    {
                        if(sSize.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sSize = sSize.Substring(2);
                        }

                        // gSize is passed to SendRegionHash as both the region length and the size
                        // of the Hash array it allocates.
                        gSize = uint.Parse(sSize, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_SIZE_NULL;
                        goto errorreturn;
                    }

                    // Assign hashId 
                    string sHashId = (string)OneRegioHashInArray.GetValue("hash_id");
                    if(sHashId != null)
                    {
                        if(sHashId.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sHashId = sHashId.Substring(2);
                        }

                        gHashId = uint.Parse(sHashId, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_HASHID_NULL;
                        goto errorreturn;
                    }

                    // Assign gValue
                    string sValue = (string)OneRegioHashInArray.GetValue("value");
                    if(sValue != null)
                    {
                        if(sValue.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                        {
                            sValue = sValue.Substring(2);
                        }

                        // gValue becomes lastTestStep, which is placed into the command word
                        // below.
                        gValue = uint.Parse(sValue, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        status = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_VALUE_NULL;
                        goto errorreturn;
                    }


                    // Build sromApiCmd
                    uint lastTestStep = gValue;
                    // lastTestStep lands in bits 23..16 and 0xFF fills bits 15..8, which marks the
                    // command as one whose reply is not read back. For value 2 the word is
                    // 0x3102FF00. A value above 0xFF ORs into the top byte: 0x100 becomes
                    // 0x01000000 and alters 0x31.
                    uint sromApiCmd = AlgoBriteroPsoc6Constants.REGION_HASH_OPCODE | (lastTestStep << 16) | 0xFF00;

                    // Send the region hash command to SROM API
                    status = SendRegionHash(SwdBriteroPsoc6Parameters, BriteroPsoc6Data, gAddress, sromApiCmd, gSize, out gHash, out data32);

                    // On error the remaining commands in the entrance exam are not run
                    if(status != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        // The first failing region stops the exam, and the hash returned by the
                        // call is not used.
                        goto errorreturn;
                    }
                }
            }

            // Reached only when every listed read and region hash succeeded.
            status = BriteroPsoc6ErrorCode.ERROR_OK;
        errorreturn:
            return status;
        }


        // =======================================================================
        public BriteroPsoc6ErrorCode ProcessProvReq(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Helper BriteroPsoc6Helper, string payloadString)
        {
            // Decodes the request token and checks only its prod_id against the stored product ID.
            // Nothing else in the request is read here.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] provisionReqBytes = BriteroPsoc6Helper.base64urldecode(payloadString);
            string provisionReqStr = System.Text.Encoding.ASCII.GetString(provisionReqBytes);

            // Validate the input as a JobFile.  The job file must have the proper format and all values set correctly
            JObject jobparams = JObject.Parse(provisionReqStr);

            // A prod_id that is present but not a string would make this cast throw. A missing key
            // gives null and takes the absent branch.
            string gotProdId = (string)jobparams["prod_id"];
            if(gotProdId != null)
            {
                // The product ID is set by ProcessRotAuth, so that must run first. The comparison
                // ignores case. When the stored ID is still null, the comparison is non-zero and
                // the request is reported as a mismatch.
                if(string.Compare(gotProdId, BriteroPsoc6Data.BriteroPsoc6ProdId, true) != 0)
                {
                    // A mismatch returns without touching the device or the stored product ID.
                    status = BriteroPsoc6ErrorCode.ERROR_READ_PROV_REQ_PROD_ID_MISMATCH;
                    goto errorreturn;
                }
            }
            else
            {
                status = BriteroPsoc6ErrorCode.ERROR_READ_PROV_REQ_FILE_PROD_ID_ABSENT;
                goto errorreturn;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;
        errorreturn:
            return status;
        }

        // =======================================================================
        public BriteroPsoc6ErrorCode ProcessRotAuth(SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Helper BriteroPsoc6Helper, string payloadString)
        {
            // Decodes the ROT authorization token and keeps only its prod_id.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] RotAuthBytes = BriteroPsoc6Helper.base64urldecode(payloadString);
            string RotAuthStr = System.Text.Encoding.ASCII.GetString(RotAuthBytes);

            // Validate the input as a JobFile.  The job file must have the proper format and all values set correctly
            JObject jobparams = JObject.Parse(RotAuthStr);

            string prodId = (string)jobparams["prod_id"];
            if(prodId != null)
            {
                // This stored value is what ProcessProvReq later checks incoming requests against.
                BriteroPsoc6Data.BriteroPsoc6ProdId = prodId;
            }
            else
            {
                // On this path BriteroPsoc6ProdId keeps its earlier value, which may be null.
                status = BriteroPsoc6ErrorCode.ERROR_READ_ROT_AUTH_FILE_PROD_ID_ABSENT;
                goto errorreturn;
            }

            // Each successful call replaces the stored product ID, so the last token processed
            // decides which requests ProcessProvReq accepts.
            status = BriteroPsoc6ErrorCode.ERROR_OK;

        errorreturn:
            return status;
        }
    }

}
