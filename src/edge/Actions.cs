/*
 * Internal action codes numbered from 1, so AcceptTerms equals 4.
 */
namespace edge
{
    internal enum Actions
    {
        ActivateDevice = 1,
        CreateProfile,
        FindRopings,
        AcceptTerms
    }
}
