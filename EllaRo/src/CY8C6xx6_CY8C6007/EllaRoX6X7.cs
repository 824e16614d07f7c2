/*
 * Configures one PSoC6 device variant for the driver framework and decides which operations run
 * for a job. The constructor fixes identity values and chip addresses. Init must run before
 * Validate or ConstructOperationQueue: it builds one shared SwdBriteroPsoc6Parameters object, the
 * memory regions and the operation lists, and hands the same parameter, data, command and helper
 * objects to most operations. ConstructOperationQueue then picks entries out of those lists by
 * position, so the order in which Init adds them is part of the contract. JobProcessEnum selects
 * the full provisioning, program-and-verify, verify-only or erase flow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using System.Security.Cryptography;
using AlgoPhy;
using EllaRo;
using AlgoSwdDesignJwtPsoc6;
using System.Collections;
using System.Threading;

namespace EllaRo.CY8C6xx6_CY8C6007
{
    public class EllaRoX6X7 : EllaRo
    {
        /// <summary>
        /// Only plain values are set here. Everything that needs FpgaApi or JobProcessEnum is built
        /// later in Init.
        /// </summary>
        public EllaRoX6X7() : base()
        {            
            #region AlgoFoundation.AlgoBase           

            Manufacturer            = AlgoFoundation.ManufacturerList.Cypress;
            DeviceId                = 0x5341;
            MemorySize              = "1MByte";
            DeviceMenuName          = "CYB06447BZI-D54";
            PartNamesString         = "CYB06447BZI-D54";
            DevicePackage           = "BGA124";
            // Init parses this string into AdapterIds, so a change made after construction but
            // before Init still takes effect.
            AdapterListString       = "110111";

            // DriverId is computed from DeviceId, so this line has to stay after DeviceId is
            // assigned.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor); // Must line up with the DeviceId and File Data Naming conventions

            #endregion

            #region CY DEVICE RELATED PROPERTES

            // ChipId and FamilyId are passed in Init to the silicon-id read, the file-reading
            // operations and the metadata operations.
            ChipId                  = 0xE2621000;
            FamilyId                = 0x100;
            // Multiplied by MainFlashRowSize in Init to give MainFlashSize, which feeds both the
            // main flash region and the shared parameters.
            NumberOfMainFlashRows   = 2048; // Number of rows in the Main Flash  
            // A value of 0 leaves out the work flash region and all three of its operations.
            WorkFlashRowNum         = 64;
            //              
            AddressMemSizeRom       = 0x20000;      // ROM Size
            // These addresses and the scratch address are only stored here. Init forwards them to
            // BriteroPsoc6Data.Init in this same order.
            AddressMemBaseIpc       = 0x40230000;   // IPC Base Address            
            AddressVtBase           = 0x402102B0;   // Vector Table Base Address            
            AddressMemBasePpu4      = 0x40014100;   // PPU Base Address for register (CRYPTO)            
            AddressIpcIntrStruct    = 0x40231000;   // IPC Intr Structure Base for cortex m0            
            // This is an offset, not an address, and is passed to BriteroPsoc6Data.Init alongside
            // the base addresses.
            OffsetIpcStructLockStatus = 0x10;       // IPC Lock Status Offset
            //
            DefaultSramScratchAddr  = 0x0802C000;   // Default SRAM Scratch Address
            //                        
            #endregion
        }

        #region Algorithm Running Methods.

        /// <summary>
        /// Objects are built in dependency order: FpgaApiMb3 first, then the shared data and
        /// parameters, then the regions and the operations that receive them. Moving a construction
        /// above an object it receives would pass that object in before it is set.
        /// </summary>
        public override void Init()
        {
            // The as cast yields null when FpgaApi does not implement IAlgoFpgaMB3. That null then
            // reaches every operation that receives FpgaApiMb3, while the operations given FpgaApi
            // are unaffected.
            FpgaApiMb3 = FpgaApi as IAlgoFpgaMB3;

            ///////////////////////////////////////////////

            // Additional Driver Data Initialization
            BriteroPsoc6Data.Init(
                        AddressMemSizeRom,           
                        AddressMemBaseIpc,           
                        AddressVtBase,               
                        AddressMemBasePpu4,          
                        AddressIpcIntrStruct,        
                        OffsetIpcStructLockStatus,   
                        DefaultSramScratchAddr);     
            
            ///////////////////////////////////////////////

            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            // PartNames is parsed in the same way from PartNamesString, which the constructor set.
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);           

            ///////////////////////////////////////////////

            #region Prepare parameters

            // Flash size of the device
            MainFlashSize = NumberOfMainFlashRows * MainFlashRowSize;

            // Device specific parameters for the SWD DAP            
            SwdBriteroPsoc6Parameters = new SwdBriteroPsoc6Parameters
            {
                DutId               = DutId,   // To use when for DUT, 0 (by default if nothing is specified), 1...3

                ApSelectInitVal     = 0x00000000,
                ApCswInitValue      = 0x03000040,
                                    
                NvicBaseAddress     = 0xE000E000,
                DwtBaseAddress      = 0xE0001000,
                                    
                FlashStartAddress   = 0x10000000,
                JobProcess = Convert.ToInt32(JobProcessEnum),

                AlgoSwdDesignJwtPsoc6 = new AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6(FpgaApiMb3),

                MainFlashSize = MainFlashSize,
                MainFlashRowSize = MainFlashRowSize,
                MainFlashRowsPerSector = MainFlashRowsPerSector,

                WorkFlashStartAddress = 0x14000000,
                WorkFlashSize = WorkFlashRowNum * WorkFlashRowSize,
                WorkFlashRowSize = WorkFlashRowSize,

                BriteroPsoc6Commands = BriteroPsoc6Commands
            };

            // MAIN FLASH
            IDictionary<string, string> mainFlashRegion0Data = new Dictionary<string, string>();
            // Every region-data entry is a string, so this size is passed as text to
            // MainFlashOperation together with the shared parameters and data.
            mainFlashRegion0Data.Add("MaxSubRangeSize", "262144");

            // The region is built from NumberOfMainFlashRows and MainFlashRowSize, the same values
            // behind MainFlashSize in the parameters, so both agree on the flash size.
            Flash = new MainFlashOperation(
                        "MAIN FLASH", 
                        NumberOfMainFlashRows, 
                        MainFlashRowSize,
                        mainFlashRegion0Data,
                        FpgaApi,
                        SwdBriteroPsoc6Parameters,
                        BriteroPsoc6Data);

            // WORK FLASH
            IDictionary<string, string> workFlashRegion1Data = new Dictionary<string, string>();
            // This one dictionary instance is reused for WFLASH, CHECKSUM and METADATA, so an
            // entry added to it shows up in all three regions.
            workFlashRegion1Data.Add("IsDataAlgoBound", "true");
            
            // Wflash is not created when WorkFlashRowNum is 0. The later WorkFlashRowNum check
            // must match this one so that an uncreated region is never added to MemoryRegions.
            if (WorkFlashRowNum != 0)
            {
                // The start address 0x14000000 equals WorkFlashStartAddress in the parameters. The
                // row count and row size come from the same fields that give WorkFlashSize.
                Wflash = new MemoryRegionV4("WFLASH",
                                            WorkFlashRowNum,
                                            WorkFlashRowSize,
                                            0,
                                            0x00,
                                            WorkFlashRowSize,
                                            false,
                                            0x14000000,     // Address Start
                                            workFlashRegion1Data);
            }

            // The arguments sit in the same positions as for the work flash, so CHECKSUM is 2
            // units of size 0x01 at its own start address, and METADATA below is 12 such units.
            Checksum = new MemoryRegionV4("CHECKSUM",
                                          2,
                                          0x01,
                                          0,
                                          0x00,
                                          0x01,
                                          false,
                                          0x90300000,     // Address Start
                                          workFlashRegion1Data);

            Metadata = new MemoryRegionV4("METADATA",
                                          12,
                                          0x01,
                                          0,
                                          0x00,
                                          0x01,
                                          false,
                                          0x90500000,     // Address Start
                                          workFlashRegion1Data);

            
            // PowerUp and PowerDown receive FpgaApi itself, not FpgaApiMb3 or the shared
            // parameters.
            PowerUp = new AlgoBriteroPsoc6PowerUp(FpgaApi);

            // PreRegionOperations receives the product-properties read and six file reads.
            // ConstructOperationQueue enqueues every entry, in list order, only on the full
            // provisioning path.
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadProductProperties(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands));
            
            // The file-reading operations also receive ChipId, FamilyId and the shared helper
            // instance.
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadCyAuthFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));
            
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadRotAuthFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));

            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadProvReqFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));   
            
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadImageCertFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));   
            
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadEntranceExamFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));

            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadGroupKeyFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));
            

            // This is index 0 of PreRegionOperationsSet2. ConstructOperationQueue reaches this
            // list by index, so the order must stay: 0 setup, 1 JTAG-to-SWD, 2 silicon id, 3
            // entrance exam processing.
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6SetupMb(FpgaApiMb3, SwdBriteroPsoc6Parameters));
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6JtagToSwd(FpgaApiMb3, SwdBriteroPsoc6Parameters));
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6ReadSiliconId(
                                        FpgaApiMb3, 
                                        SwdBriteroPsoc6Parameters, 
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data, 
                                        BriteroPsoc6Commands));            

            // EraseOperation is assigned between the Set2 additions but is not added to the list.
            // It therefore does not shift the indexes, and the step below is still index 3.
            EraseOperation = new AlgoBriteroPsoc6EraseFlash(FpgaApi,
                                                        SwdBriteroPsoc6Parameters,
                                                        BriteroPsoc6Data,
                                                        MainFlashSize,
                                                        MainFlashRowSize,
                                                        MainFlashRowsPerSector,
                                                        WorkFlashRowNum,
                                                        WorkFlashRowSize,
                                                        BriteroPsoc6Commands);

            // In the full provisioning flow, index 3 runs after the erase and before region 0 is
            // programmed.
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6ProcessEntranceExamFile(
                                        FpgaApiMb3,
                                        SwdBriteroPsoc6Parameters,                                          
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        BriteroPsoc6Commands,                                         
                                        BriteroPsoc6Helper));

            ///////////////////////////////////////////////

            MemoryRegions.Add(Flash);

            ///////////////////////////////////////////////

            if (WorkFlashRowNum != 0)
            {
                // Operations are attached only after the region is added.
                MemoryRegions.Add(Wflash);

                // WORK FLASH                
                Wflash.Operations.Add(new AlgoBriteroPsoc6WorkFlashWrite(
                                                            FpgaApiMb3,
                                                            SwdBriteroPsoc6Parameters,
                                                            BriteroPsoc6Data,
                                                            WorkFlashRowSize,
                                                            MainFlashSize,
                                                            MainFlashRowSize,
                                                            MainFlashRowsPerSector,
                                                            WorkFlashRowNum,
                                                            WorkFlashRowSize,
                                                            BriteroPsoc6Commands));
                // Read receives only the shared parameters, the row size and the commands. Write
                // and verify also receive BriteroPsoc6Data and the full flash geometry.
                Wflash.Operations.Add(new AlgoBriteroPsoc6WorkFlashRead(
                                                            FpgaApiMb3,
                                                            SwdBriteroPsoc6Parameters,                                                            
                                                            WorkFlashRowSize,
                                                            BriteroPsoc6Commands));
                Wflash.Operations.Add(new AlgoBriteroPsoc6WorkFlashVerify(
                                                            FpgaApiMb3,
                                                            SwdBriteroPsoc6Parameters,
                                                            BriteroPsoc6Data,                                                            
                                                            WorkFlashRowSize,
                                                            MainFlashSize,
                                                            MainFlashRowSize,
                                                            MainFlashRowsPerSector,
                                                            WorkFlashRowNum,
                                                            WorkFlashRowSize,
                                                            BriteroPsoc6Commands));
            }            

            ///////////////////////////////////////////////

            MemoryRegions.Add(Checksum);
            // CHECSUM
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumWrite(
                                                            FpgaApiMb3, 
                                                            SwdBriteroPsoc6Parameters, 
                                                            1,
                                                            BriteroPsoc6Commands));

            // Write, read and verify are added to Operations in that order for both CHECKSUM and
            // METADATA, each with the same literal 1.
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumRead(
                                                            FpgaApiMb3, 
                                                            SwdBriteroPsoc6Parameters, 
                                                            1,
                                                            BriteroPsoc6Commands));
            
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumVerify(
                                                            FpgaApiMb3, 
                                                            SwdBriteroPsoc6Parameters, 
                                                            1, 
                                                            BriteroPsoc6Commands));

            ///////////////////////////////////////////////

            MemoryRegions.Add(Metadata);

            // The metadata operations follow the checksum pattern but also receive ChipId.
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataWrite(
                                                            FpgaApiMb3, 
                                                            SwdBriteroPsoc6Parameters, 
                                                            1,                                                             
                                                            ChipId,
                                                            BriteroPsoc6Commands));

            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataRead(
                                                            FpgaApiMb3, 
                                                            SwdBriteroPsoc6Parameters, 
                                                            1,                                                             
                                                            ChipId,
                                                            BriteroPsoc6Commands));

            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataVerify(
                                                            FpgaApiMb3, 
                                                            SwdBriteroPsoc6Parameters, 
                                                            1,                                                            
                                                            ChipId,
                                                            BriteroPsoc6Commands));

            // PostRegionOperationsSet2 runs after programming on the full provisioning path, in
            // this order: ROT command, device response, device-key certificate, provisioning
            // command.
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6CreateRotCmd(
                                            FpgaApi,
                                            SwdBriteroPsoc6Parameters,                                             
                                            BriteroPsoc6Data,
                                            MainFlashSize,
                                            MainFlashRowSize,
                                            MainFlashRowsPerSector,
                                            WorkFlashRowNum,
                                            WorkFlashRowSize,
                                            BriteroPsoc6Commands,
                                            BriteroPsoc6Helper));

            // Like the other three post-region operations, this one receives FpgaApi rather than
            // FpgaApiMb3.
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6ReceiveAndProcessDevRsp(
                                        FpgaApi,
                                        SwdBriteroPsoc6Parameters,
                                        ChipId,
                                        FamilyId,
                                        BriteroPsoc6Data,
                                        MainFlashSize,
                                        MainFlashRowSize,
                                        MainFlashRowsPerSector,
                                        WorkFlashRowNum,
                                        WorkFlashRowSize,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));

            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6GenCertForDeviceKey(
                                        FpgaApi,
                                        SwdBriteroPsoc6Parameters,                                        
                                        BriteroPsoc6Data,
                                        MainFlashSize,
                                        MainFlashRowSize,
                                        MainFlashRowsPerSector,
                                        WorkFlashRowNum,
                                        WorkFlashRowSize,
                                        BriteroPsoc6Commands));

            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6CreateProvCmd(
                                        FpgaApi,
                                        SwdBriteroPsoc6Parameters,
                                        BriteroPsoc6Data,
                                        MainFlashSize,
                                        MainFlashRowSize,
                                        MainFlashRowsPerSector,
                                        WorkFlashRowNum,
                                        WorkFlashRowSize,
                                        BriteroPsoc6Commands,
                                        BriteroPsoc6Helper));

            // PowerDown, like PowerUp, is kept in its own property, and ConstructOperationQueue
            // never enqueues it.
            PowerDown = new AlgoBriteroPsoc6PowerDown(FpgaApi);

            // Lookup is by these exact string keys. Each key maps to a Pkcs11Interop mechanism
            // object for the CKM constant in its value, so "CKM_ECDSA_KEY_PAIR_GEN" resolves to
            // CKM_EC_KEY_PAIR_GEN.
            PsocMechanisms = new Dictionary<string, Net.Pkcs11Interop.HighLevelAPI.IMechanism>()
            {
                { "CKM_ECDSA_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_EC_KEY_PAIR_GEN) },
                { "CKM_RSA_PKCS_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_RSA_PKCS_KEY_PAIR_GEN) },
                { "CKM_ECDSA_SHA256", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_ECDSA_SHA256) },
                { "CKM_AES_CBC_PAD", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_AES_CBC_PAD) }
            };

            // The public and private key templates use the same curve identifier string, so a key
            // pair generated from them shares one curve.
            PsocAttributes = new Dictionary<string, List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute>>()
            {
                { "ECDSA_PUBLIC_KEY_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.2.840.10045.3.1.7") },
                { "ECDSA_PRIVATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.2.840.10045.3.1.7", false) },
            };
            #endregion
        }

        /// <summary>
        /// Returns true only when ValidateOperations accepts all four operation lists. Any errors
        /// it finds go into the caller's collection.
        /// </summary>
        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            bool valid = false;

            // JobProcessEnum may have changed since Init, so it is copied into the shared
            // parameters again here. Every operation that holds that object sees the new value.
            SwdBriteroPsoc6Parameters.JobProcess = Convert.ToInt32(JobProcessEnum);

            if (ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2))
            {
                valid = true;
            }

            return valid;
        }
        #endregion

        /// <summary>
        /// A Queue is first-in first-out, so the enqueue order is the run order. An
        /// ExecutionFlowType other than the two handled returns an empty queue.
        /// </summary>
        public override Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            Queue<DriverOperation> operationQueue = new Queue<DriverOperation>();

            // The job is compared as an int against JobProgVerifyProcessBriteroPsoc6 values. A job
            // that matches none of the three named values takes the full provisioning path.
            int job = Convert.ToInt32(JobProcessEnum);

            if (type == ExecutionFlowType.MainExecution)
            {
                // On-board programming erases and then programs and verifies region 0 only. The file
                // reads and post operations are skipped.
                if (job == (int)JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify)
                {
                    // OPERATION QUEUE
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));    // SETUP FRIENDLY BOARD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));    // ENG JTAG TO SWD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));    // READ SILICON ID
                    // The erase is queued before Program, so region 0 is written after the flash
                    // is erased.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));

                    // enabledRegions must be non-null on this path, because Contains is called on
                    // it directly. Only region 0, the main flash added first in Init, is
                    // programmed and verified; other enabled regions are ignored.
                    if (enabledRegions.Contains(0))
                    {
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, new int[] { 0 }));
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
                    }
                }
                else if (job == (int)JobProgVerifyProcessBriteroPsoc6.VerifyOnly)
                {
                    // Verify-only connects the same way, then checks the device contents as found,
                    // with no erase or program.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));    // SETUP FRIENDLY BOARD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));    // ENG JTAG TO SWD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));    // READ SILICON ID
                                        
                    if (enabledRegions.Contains(0))                    
                    {
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
                    }
                }
                else if (job == (int)JobProgVerifyProcessBriteroPsoc6.EraseFlash)
                {
                    // Erase-only connects and erases, and queues nothing after that.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));    // SETUP FRIENDLY BOARD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));    // ENG JTAG TO SWD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));    // READ SILICON ID
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));
                }
                else
                {                    
                    // Example with enabledRegions {0, 1}: every PreRegionOperations entry, then
                    // setup, JTAG-to-SWD, silicon id, erase, entrance exam, program 0, verify 0,
                    // and finally the four post-region operations. Region 1 is never queued.
                    foreach (var preRegionOperation in PreRegionOperations)
                    {
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, preRegionOperation));
                    }

                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));    // SETUP FRIENDLY BOARD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));    // ENG JTAG TO SWD
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));    // READ SILICON ID

                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));

                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[3]));    // PROCESS ENTRANCE EXAM

                    // On this path a null or empty enabledRegions just skips programming and
                    // verifying.
                    if (enabledRegions != null && enabledRegions.Length > 0 && enabledRegions.Contains(0))
                    {
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, new int[] { 0 }));
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
                    }

                    // The post-region operations are queued even when region 0 was not programmed.
                    foreach (var postRegionOperation in PostRegionOperationsSet2)
                    {
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, postRegionOperation));
                    }
                }
            }
            else if (type == ExecutionFlowType.OtherExecution)                          // Verifying        
            {
                // This flow connects the same way, then verifies exactly the regions passed in,
                // with one Verify entry that covers all of them. A null or empty enabledRegions
                // gives a queue that only connects.
                operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));    // SETUP FRIENDLY BOARD
                operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));    // ENG JTAG TO SWD
                operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));    // READ SILICON ID

                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                }
            }

            return operationQueue;
        }      
    }
}
