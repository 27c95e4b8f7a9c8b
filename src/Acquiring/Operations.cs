/*
 * Assigns fixed integer codes to operation kinds; the numeric order differs from the declaration
 * order.
 */
namespace Acquiring
{
    internal enum Operations
    {
        SALE = 1,
        CANCEL = 4,
        TEST_CONNECTION = 26,
        RETURN = 29,
        EMERGENCY_CANEL = 53,
        REVISION = 59,
        USER_COMMAND = 63,
        /// <summary>
        /// Codes 20–22 fall numerically between CANCEL and TEST_CONNECTION.
        /// </summary>
        SHORT_REPORT = 20,
        FULL_REPORT = 21,
        CHECK_COPY = 22
    }
}
