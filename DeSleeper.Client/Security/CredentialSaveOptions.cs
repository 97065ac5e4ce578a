namespace DeSleeper.Client.Security
{
    /// <summary>
    /// ForceSave is zero, so a default value forces saving.
    /// </summary>
    internal enum CredentialSaveOptions
    {
        ForceSave, // Always save
        AllowSave, // Allow saving only if user requests
        DoNotAllowSave, // Do not save user data
    }
}
