/*
 * Enumerates UART data formats with explicit numeric codes, and three voltage levels numbered
 * implicitly from zero.
 */
namespace AlgoPhy
{
    public enum UART_DATA_FORMAT
    {
        UART_8N1 = 3,
        UART_8N2 = 7,
        UART_ODD_PARITY = 8,
        UART_EVEN_PARITY = 24,
    }
    public enum VoltageLevels
    {
        V33,
        V25,
        V18
    }
}
