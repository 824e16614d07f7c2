/*
 * Holds flash geometry, the shared command object and the SWD design instance on top of the base
 * SWD parameters. Init builds one instance and shares it with most operations.
 */
using System;
using AlgoSwdDesignJwtPsoc6;
using AlgoSwd;

namespace EllaRo
{
    [Serializable()]
    public class SwdBriteroPsoc6Parameters : SwdParameters  // Values are uint
    {
        public uint MainFlashSize;
        public uint MainFlashRowSize;
        public uint MainFlashRowsPerSector;

        public uint WorkFlashStartAddress;
        public uint WorkFlashSize;
        public uint WorkFlashRowSize;

        public AlgoBriteroPsoc6Commands BriteroPsoc6Commands;

        public AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6 AlgoSwdDesignJwtPsoc6;

        public SwdBriteroPsoc6Parameters() : base()        
        {                        
            // This stays null until a caller sets it; the object initializer in Init runs after
            // this constructor.
            AlgoSwdDesignJwtPsoc6 = null;
        }
    }
}
