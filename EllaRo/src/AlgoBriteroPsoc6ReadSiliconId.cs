/*
 * Checks that the connected device reports the expected silicon ID, then reads its unique ID
 * through the command object and shared data passed in. Run packs four identity bytes from the
 * family and chip IDs and passes them to CheckSiliconID. ReadUniqueId is called only if that check
 * succeeds. Any non-OK result from either call is split into four level codes and thrown as a
 * ViperException.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using AlgoBase;
using ViperExceptions;
using AlgoFoundation;
using AlgoPhy;

namespace EllaRo
{
    [Serializable]
    public class AlgoBriteroPsoc6ReadSiliconId : IRun, IOperation
    {
        private readonly IAlgoFpgaMB3 _api;
        private SwdBriteroPsoc6Parameters _params;
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands;
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data;
        private UInt32 _ChipID;
        private UInt32 _FamilyID;

        private bool _enabled = true;

        public AlgoBriteroPsoc6ReadSiliconId(IAlgoFpgaMB3 api, SwdBriteroPsoc6Parameters parameter, UInt32 ChipID, UInt32 FamilyID, AlgoBriteroPsoc6Data BriteroPsoc6Data, AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;
            _ChipID = ChipID;
            _FamilyID = FamilyID;
        }

        //---------------------------------------------------------------------------------
        public void Run()
        {
            byte[] SiliconIdBytes = new byte[4]; //message is 4bytes long 
            // Starts as ERROR_UNKNOWN but is always overwritten by CheckSiliconID before it is
            // tested.
            BriteroPsoc6ErrorCode BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // Filled only by CheckSiliconID through its out parameter. ReadUniqueId does not
            // update it, so a unique-ID failure reports the SysCall value left by the silicon
            // check.
            UInt32 ErrorCode = 0;

            // Bytes 0–1 are the low 16 bits of the family ID and bytes 2–3 are the top 16 bits of
            // the chip ID, each high byte first. For example, family 0x0102 and chip 0xA1B2C3D4
            // give 01 02 A1 B2; the chip ID's lower 16 bits are not sent.
            SiliconIdBytes[0] = (byte)((_FamilyID & 0xFF00) >> 8);
            SiliconIdBytes[1] = (byte)((_FamilyID & 0x00FF));
            SiliconIdBytes[2] = (byte)((_ChipID & 0xFF000000) >> 24);
            SiliconIdBytes[3] = (byte)((_ChipID & 0x00FF0000) >> 16);
            // CheckSiliconID gets the packed bytes together with the shared data, and its result
            // alone decides whether ReadUniqueId runs.
            BriteroPsoc6ErrorPart = _BriteroPsoc6Commands.CheckSiliconID(_params, SiliconIdBytes, _BriteroPsoc6Data, out ErrorCode);

            if (BriteroPsoc6ErrorPart == BriteroPsoc6ErrorCode.ERROR_OK)
            {
                /*----Read unique ID----*/
                Console.WriteLine(" Call ReadUniqueId ");
                // The result of ReadUniqueId replaces the OK value, so a failure here is the error
                // that gets reported below.
                BriteroPsoc6ErrorPart = _BriteroPsoc6Commands.ReadUniqueId(_params, _BriteroPsoc6Data);
                if (BriteroPsoc6ErrorPart == BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    BriteroPsoc6ErrorPart = BriteroPsoc6ErrorCode.ERROR_OK;
                }
            }

            if (BriteroPsoc6ErrorPart != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // Same four-level split as the other steps: each masked part is cast back to the
                // enum for the message.
                UInt32 ec1 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_TOP_LEVEL_RC;
                UInt32 ec2 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_2_RC;
                UInt32 ec3 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_3_RC;
                UInt32 ec4 = (UInt32)BriteroPsoc6ErrorPart & AlgoBriteroPsoc6Data.MASK_LEVEL_4_RC;

                throw new ViperException(ErrorCodes.TestExecutionFailed,
                    string.Format(" DUT{0} -  Read Silicon ID. SysCall error: 0x{1:X8}, Application level-1 error: {2}, Application level-2 error: {3}, Application level-3 error: {4}, Application level-4 error: {5}",
                     _params.DutId, ErrorCode, (BriteroPsoc6ErrorCode)ec1, (BriteroPsoc6ErrorCode)ec2, (BriteroPsoc6ErrorCode)ec3, (BriteroPsoc6ErrorCode)ec4
                    )
                );
            }
        }

        //---------------------------------------------------------------------------------      
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        //---------------------------------------------------------------------------------
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false; // by asyn MB we want to run serial!!!
        }

        //---------------------------------------------------------------------------------
        public bool Optional { get { return false; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "Read Silicon ID"; } }
        public bool ModifiesDevice { get { return false; } }
        /// <summary>
        /// RunSerial is false here, while the provisioning-request and dev_rsp steps return true.
        /// </summary>
        public bool RunSerial { get { return false; } }

        //---------------------------------------------------------------------------------
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// These IOperation members do nothing and return null.
        /// </summary>
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

    }
}
