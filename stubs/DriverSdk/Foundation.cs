// Stand-in for the programming system's driver SDK: error codes, manufacturer and release
// lists (AlgoFoundation), the SDK's exception (ViperExceptions) and the SWD status words
// (DataIO.Errors).
using System;

namespace AlgoFoundation
{
    public enum ErrorCodes
    {
        AlgoIo = 1,
        UNEXPECTED_EXCEPTION,
        DUT_PROGRAM_VERIFICATION_FAILURE,
        AlgorithmError,
        ApplicationError,
        DataIO,
        DUT_COMMUNICATION_FAILURE,
        DUT_PROGRAM_FAILURE,
        FlashAlgoProgramError,
        FlashAlgoReadError,
        FlashAlgoVerifyError,
        PSOC6ApplicationError,
        TestExecutionFailed,
        VERIFICATION_FAILED,
    }

    public enum ManufacturerList
    {
        Cypress,
    }

    public enum DriverFamilyFlag
    {
        MB_3,
    }

    public enum DriverReleaseStatus
    {
        Alpha,
    }

    public class AlgoVersioning
    {
        public AlgoVersioning(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}

namespace ViperExceptions
{
    public class ViperException : Exception
    {
        public ViperException(AlgoFoundation.ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public AlgoFoundation.ErrorCodes ErrorCode { get; }
    }
}

namespace DataIO.Errors
{
    /// <summary> Status words of an SWD transfer, as the board answers them. </summary>
    public enum SwdErrorCode : uint
    {
        SWD_OK = 0x00,
        SWD_ACK_FAULT = 0x02,
        SWD_ACK_PARITY_BIT = 0x05,
    }
}
