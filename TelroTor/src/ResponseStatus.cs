/*
 * Two command outcomes: COMMAND_FAILED is 0 and COMMAND_SUCCESS is 1.
 */
namespace TelroTor
{
    public enum ResponseStatus
    {
        COMMAND_FAILED,
        COMMAND_SUCCESS
    }
}
