/*
 * Enumerates four frame fields, implicitly numbered 0 through 3 in declaration order.
 */
namespace AlgoPhy
{
    public enum Seq_FrameFields
    {
        DataIn,
        CtrlIn,
        CompData,
        CompMask
    };
}
