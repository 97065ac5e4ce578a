/*
 * Five outcomes for a credential check; Good is zero, so an uninitialized value reads as Good.
 */
namespace DeSleeper.Client.Security
{
    internal enum CredentialState
    {
        Good,
        Bad,
        UnknownNoSave,
        UnknownSavePending,
        Cancelled,
    }
}
