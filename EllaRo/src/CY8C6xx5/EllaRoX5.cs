/*
 * Configures one PSoC 6 part for the programming driver and decides which operations run for a
 * job. The constructor fixes the part's identity, flash geometry and register addresses. Init must
 * run before Validate or ConstructOperationQueue, because it builds the shared
 * SwdBriteroPsoc6Parameters, BriteroPsoc6Data state and every operation object those methods use.
 * Init also files the operations into lists, memory regions and PKCS#11 mechanism and template
 * tables. ConstructOperationQueue then picks operations out of those lists by position, so it
 * depends on the order in which Init adds them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using AlgoBase;
using AlgoPhy;
using AlgoFoundation;

using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using EllaRo;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using AlgoBase.Cryptography.Pkcs11;
using AlgoSwdDesignJwtPsoc6;

namespace EllaRo.CY8C6xx5
{
    /// <summary>
    /// This class provides the interface function of 
    /// module tests to operates the FPGA team MB3 algo 
    /// functions
    /// </summary>
    public class EllaRoX5 : EllaRo
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public EllaRoX5()
        {
            //////////////////////////////////////////////////
            // Fill in Initial Variables of CY8C6DX5

            Manufacturer = ManufacturerList.Cypress;
            // DeviceId is an input to CalculateDriverId below, so changing it also changes
            // DriverId.
            DeviceId = 0x4F81;
            // Descriptive only; the byte size the code uses is computed in Init as 1024 rows × 512
            // bytes = 524288 bytes, which is 512 KiB.
            MemorySize = "512kByte";
            // Only the menu label; the list of part names comes from PartNamesString, parsed in
            // Init.
            DeviceMenuName = "CYB06445LQI-S3D42";
            // A single name here yields a one-entry PartNames list when Init parses it.
            PartNamesString = "CYB06445LQI-S3D42";

            // Package text stored for the base class; nothing in this class reads it back.
            DevicePackage = "QFN68";

            // Init turns this string into AdapterIds through CreateAdapterListFromAdapterString.
            AdapterListString = "220116";

            //////////////////////////////////////////////////
            // Variables used internally by the Algo

            ChipId = 0xE70D1200;
            // ChipId and FamilyId are handed to ReadSiliconId, the auth and provisioning file
            // readers, and the metadata operations.
            FamilyId = 0x00000105;

            // Main flash size follows in Init as this count times MainFlashRowSize: 1024 × 512 =
            // 524288 bytes.
            NumberOfMainFlashRows = 0x0400u; //1024
            // With zero rows, Init computes WorkFlashSize as 0 × 512 = 0, and that zero is passed
            // to the erase and post-region operations.
            WorkFlashRowNum = 0x0000u;

            // Must come after DeviceId is set; Version, AlgoTypeVersion and AlgoFlavor are
            // whatever values the base class holds at this point.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

            // Special Flash Sizes
            MainFlashRowSize = 0x0200; //512
            // One sector is 512 rows × 512 bytes = 262144 bytes, the same number Init gives Flash
            // as MaxSubRangeSize, so main flash spans two sectors.
            MainFlashRowsPerSector = 0x200; //512
            // Multiplied by WorkFlashRowNum in Init, so with zero rows this size has no effect on
            // WorkFlashSize.
            WorkFlashRowSize = 0x200; //512

            // Memory and Register Address
            AddressMemSizeRom = 0x00010000; //64KB
            // Init passes these values to BriteroPsoc6Data.Init in exactly this argument order.
            AddressMemBaseIpc = 0x40220000;
            AddressVtBase = 0x40201120;
            AddressMemBasePpu4 = 0x40010100;
            AddressIpcIntrStruct = 0x40221000;
            OffsetIpcStructLockStatus = 0x1C;
            // Last argument of BriteroPsoc6Data.Init.
            DefaultSramScratchAddr = 0x0802C000;

        }
        #endregion

        #region Init Functions
        /// <summary>
        /// This function initializes the MB3 registers. It is the first function
        /// to be called before any execution of the downloader module tests
        /// </summary>
        public override void Init()
        {
            // Set FpgaApiMb3 Dependency
            FpgaApiMb3 = FpgaApi as IAlgoFpgaMB3;

            // Update BriteroPsoc6Data
            BriteroPsoc6Data.Init(AddressMemSizeRom, AddressMemBaseIpc, AddressVtBase, AddressMemBasePpu4, AddressIpcIntrStruct
                , OffsetIpcStructLockStatus, DefaultSramScratchAddr);

            // Update properties from strings that the tester does not have access to.
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            // PartNames is rebuilt from the string on every Init call, so edits to PartNamesString
            // take effect at the next Init.
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // Calculate variables
            MainFlashSize = NumberOfMainFlashRows * MainFlashRowSize;
           

            //////////////////////////////////////////////////
            // Initializing instances of Used Items

            // SWD parameters 
            SwdBriteroPsoc6Parameters = new SwdBriteroPsoc6Parameters
            {
                DutId = DutId,
                ApSelectInitVal = 0,
                ApCswInitValue = 0x03000040,
                NvicBaseAddress = 0xE000E000,
                DwtBaseAddress = 0xE0001000,
                FlashStartAddress = 0x10000000,
                JobProcess = Convert.ToInt32(JobProcessEnum),
                AlgoSwdDesignJwtPsoc6 = new AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6(FpgaApiMb3),
                MainFlashSize = this.MainFlashSize,
                MainFlashRowSize = this.MainFlashRowSize,
                MainFlashRowsPerSector = this.MainFlashRowsPerSector,
                WorkFlashStartAddress = 0x14000000,
                WorkFlashSize = WorkFlashRowNum * WorkFlashRowSize,
                WorkFlashRowSize = WorkFlashRowSize,

                BriteroPsoc6Commands = BriteroPsoc6Commands
                
            };

            // A new dictionary holding string values, so MainFlashOperation receives the size as
            // text.
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            // 262144 equals one sector: MainFlashRowsPerSector × MainFlashRowSize = 512 × 512.
            parameters.Add("MaxSubRangeSize", "262144");
            // Flash receives the same SwdBriteroPsoc6Parameters and BriteroPsoc6Data instances as
            // the other operations, so state written earlier in the queue reaches it.
            Flash = new MainFlashOperation("MAIN FLASH", NumberOfMainFlashRows,
                                            MainFlashRowSize, parameters, FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data);

            // One dictionary instance is shared by Checksum and Metadata, so an entry added here
            // reaches both regions.
            IDictionary<string, string> dataRegionParameters = new Dictionary<string, string>();
            dataRegionParameters.Add("IsDataAlgoBound", "true");
            // The row count 2 matches CHECKSUM_NUM_OF_ROWS but is a literal, and the base address
            // is the enum value cast to long.
            Checksum = new MemoryRegionV4("CHECKSUM", 2, 1, 0, 0, 1, false, (long)CY_PSOC6_FLASHMEMORY.CHECKSUM_STARTING_ADDRESS,
                dataRegionParameters);
            // The row count 12 is a literal equal to METADATA_NUM_OF_ROWS (0x0C), and the base
            // address comes from the enum.
            Metadata = new MemoryRegionV4("METADATA", 12, 1, 0, 0, 1, false, (long)CY_PSOC6_FLASHMEMORY.METADATA_STARTING_ADDRESS,
                dataRegionParameters);

            //Pre Region 
            //power up
            PowerUp = new AlgoBriteroPsoc6PowerUp(FpgaApi);

            // PreRegionOperations holds the product-properties read and the file readers; only the
            // default job-process branch queues them, in this order.
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadProductProperties(FpgaApiMb3, SwdBriteroPsoc6Parameters, BriteroPsoc6Data, BriteroPsoc6Commands));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadCyAuthFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadRotAuthFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data,  BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadProvReqFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadImageCertFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadEntranceExamFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadGroupKeyFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            // ConstructOperationQueue reads PreRegionOperationsSet2 by index: 0 SetupMb, 1
            // JtagToSwd, 2 ReadSiliconId, 3 ProcessEntranceExamFile, so the add order must stay.
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6SetupMb(FpgaApiMb3, SwdBriteroPsoc6Parameters));
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6JtagToSwd(FpgaApiMb3, SwdBriteroPsoc6Parameters));
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6ReadSiliconId(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands));
            // EraseOperation is held on its own and is not added to any list, so it does not shift
            // the Set2 indices around it.
            EraseOperation = new AlgoBriteroPsoc6EraseFlash(FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector, WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands);

            // Lands at index 3 of PreRegionOperationsSet2 because the erase object above is not in
            // that list.
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6ProcessEntranceExamFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));

            //Memory Regions
            MemoryRegions.Add(Flash);
            //regions handle their operations
            MemoryRegions.Add(Checksum);
            // Checksum runs write, read and verify in this add order.
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumWrite(FpgaApiMb3, SwdBriteroPsoc6Parameters, 1, BriteroPsoc6Commands));
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumRead(FpgaApiMb3, SwdBriteroPsoc6Parameters, 1, BriteroPsoc6Commands));
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumVerify(FpgaApiMb3, SwdBriteroPsoc6Parameters, 1, BriteroPsoc6Commands));

            // Init adds regions in the order Flash, Checksum, Metadata.
            MemoryRegions.Add(Metadata);
            // Unlike the checksum operations, the metadata operations also take ChipId.
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataWrite(FpgaApiMb3, SwdBriteroPsoc6Parameters, 1, ChipId, BriteroPsoc6Commands));
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataRead(FpgaApiMb3, SwdBriteroPsoc6Parameters, 1, ChipId, BriteroPsoc6Commands));
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataVerify(FpgaApiMb3, SwdBriteroPsoc6Parameters, 1, ChipId, BriteroPsoc6Commands));

            //Post Region
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6CreateRotCmd(FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                            WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands, BriteroPsoc6Helper));

            // Post operations are queued in add order: CreateRotCmd, then ReceiveAndProcessDevRsp,
            // GenCertForDeviceKey and CreateProvCmd.
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6ReceiveAndProcessDevRsp(FpgaApi, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data,
                                                                                    MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector, WorkFlashRowNum, WorkFlashRowSize
                                                                                   , BriteroPsoc6Commands, BriteroPsoc6Helper));

            // Unlike its neighbours, this constructor is not given BriteroPsoc6Helper.
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6GenCertForDeviceKey(FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector
                                                                             , WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands ));

            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6CreateProvCmd(FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector
                                                                             , WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands, BriteroPsoc6Helper));

            // PowerUp and PowerDown are stored in properties, not added to the operation lists.
            PowerDown = new AlgoBriteroPsoc6PowerDown(FpgaApi);

            //////////////////////////////////////////////////
            // Create and Fill in Mechanisms supported
            PsocMechanisms = new Dictionary<string, IMechanism>()
            {
                {"CKM_ECDSA_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_EC_KEY_PAIR_GEN)},//OK
                {"CKM_RSA_PKCS_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN)},//OK

                {"CKM_ECDSA_SHA256", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_ECDSA_SHA256)},//OK
                {"CKM_AES_CBC_PAD", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_AES_CBC_PAD)}
            };

            //////////////////////////////////////////////////
            //**for Key generation/pair**
            // Create Templates
            PsocAttributes = new Dictionary<string, List<IObjectAttribute>>()
            {
                {
                    "ECDSA_PUBLIC_KEY_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.2.840.10045.3.1.7")
                },
                {
                    "ECDSA_PRIVATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.2.840.10045.3.1.7",
                        signValue: false)
                }
            };
        }
        #endregion

        #region Other Functions
        /// <summary>
        /// Validate
        /// </summary>
        /// <param name="errors"></param>
        /// <returns>bool</returns>
        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            // Stays false unless ValidateOperations succeeds.
            bool validate = false;
            // JobProcessEnum is copied into the parameters only when they are built in Init, so it
            // is copied again here to pick up a later change; this needs Init to have run first.
            SwdBriteroPsoc6Parameters.JobProcess = Convert.ToInt32(JobProcessEnum);
            // All four lists are passed, including PostRegionOperations, which this class never
            // fills; errors is passed by reference for ValidateOperations to use.
            if (ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2))
            {
                validate = true;
            }
            return validate;
        }
        /// <summary>
        /// Constructs the operation queue based on execution flow type and enabled regions.
        /// </summary>
        /// <param name="type">Execution flow type (MainExecution/OtherExecution)</param>
        /// <param name="enabledRegions">Array contains region indices to execute.</param>
        /// <returns> </returns>
        public override Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {

            // A flow type that is neither MainExecution nor OtherExecution falls through both
            // branches and returns this queue empty.
            Queue<DriverOperation> operations = new Queue<DriverOperation>();

            // Read on each call, so the current JobProcessEnum decides the branch.
            int jobProcess = Convert.ToInt32(JobProcessEnum);
            if (type == ExecutionFlowType.MainExecution)
            {
               // DataProgrammingVerify runs setup, erase, then program and verify of region 0
               // only; the PreRegionOperations file readers and the post operations are not
               // queued.
               if (jobProcess == (int)JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify)
                {
                    //SetupMb, JtagToSwd, ReadSiliconId
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));
                    // Index 1 is JtagToSwd and index 2 is ReadSiliconId, per Init's add order.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));

                    //Erase
                    operations.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));
                    // Example: enabledRegions {0, 2} queues Program and Verify for region 0 only;
                    // indices other than 0 are ignored in this branch.
                    if (enabledRegions.Contains(0))  //because Erase
                    {
                        //region 0
                        //erase should be as if there is a region
                        operations.Enqueue(new DriverOperation(DriverOperationType.Program, null, new[] { 0 }));
                        // A null operation with region array {0} asks for the Verify of that
                        // region index, which is Flash as the first region Init adds.
                        operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new[] { 0 }));
                    }

                }
                else if (jobProcess == (int)JobProgVerifyProcessBriteroPsoc6.VerifyOnly)
                {
                    //SetupMb, JtagToSwd, ReadSiliconId
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));
                    // Same three setup operations as the other branches, in the same order.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));

                    // There is no erase and no Program entry here, only the Verify entry
                    // for region 0.
                    if (enabledRegions.Contains(0))
                    {
                        //region 0
                        operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new[] { 0 }));
                    }

                }
                else if (jobProcess == (int)JobProgVerifyProcessBriteroPsoc6.EraseFlash)
                {

                    // EraseFlash queues setup and erase only and ignores enabledRegions.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));

                    //Erase
                    operations.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));
                }
                else
                {
                    // Default job process: the file readers run first, before the target is set up
                    // over SWD.
                    foreach (IRun preOp in PreRegionOperations)
                    {
                        operations.Enqueue(new DriverOperation(DriverOperationType.Operation, preOp));
                    }
                    //SetupMb, JtagToSwd, ReadSiliconId
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));
                    // Setup follows the file reads, then erase, then entrance-exam processing.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));
                    // Erase is queued before entrance-exam processing (Set2 index 3) and before
                    // programming.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));

                    //EntranceExamFile
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[3]));

                    // A null or empty enabledRegions skips Program and Verify but still lets the
                    // post operations below run.
                    if (enabledRegions != null && enabledRegions.Length > 0)
                    {
                        // Only region 0 is acted on; Checksum and Metadata are never queued by
                        // this branch.
                        if (enabledRegions.Contains(0))
                        {
                            // Program precedes Verify so the verify reads back what was just
                            // written.
                            operations.Enqueue(new DriverOperation(DriverOperationType.Program, null, new[] { 0 }));
                            operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new[] { 0 }));
                        }
                    }


                    //run it regardless of region setting
                    foreach (IRun postOp in PostRegionOperationsSet2)
                    {
                        // Post operations are queued with the Operation type. No branch queues
                        // PostRegionOperations, only the Set2 list.
                        operations.Enqueue(new DriverOperation(DriverOperationType.Operation, postOp));
                    }
                }

            }
            else if (type == ExecutionFlowType.OtherExecution)
            {
                // OtherExecution ignores the job process and starts with the same three setup
                // operations.
                operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0]));
                operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1]));
                operations.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2]));
                // With a null or empty array, only the three setup operations are queued.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    // One Special entry carries the whole enabledRegions array unchanged, not just
                    // index 0.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Special, null, enabledRegions));
                }

            }
            // The caller receives a new queue on each call; nothing is cached between calls.
            return operations;
        }


        #endregion
    }
}
