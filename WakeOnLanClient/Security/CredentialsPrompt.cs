using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace WakeOnLanClient.Security
{
    /// <summary>
    /// Values match the CREDUI_FLAGS_* constants of CredUIPromptForCredentials and can be combined
    /// as bits; changing any value breaks the native call.
    /// </summary>
    [Flags]
    enum CREDUI_FLAGS
    {
        /// <summary>
        /// Indicates that the user presented incorrect credentials in an earlier authentication attempt.
        /// Your dialog box can use this flag to alert the user that a previous authentication attempt
        /// failed and then display new error information, if any.
        /// </summary>
        INCORRECT_PASSWORD = 0x00001,

        /// <summary>
        /// Do not persist the provided credentials. This flag overrides CREDUI_FLAGS_SHOW_SAVE_CHECKBOX,
        /// CREDUI_FLAGS_DO_NOT_PERSIST can be set to prevent users from persisting their credentials
        /// on shared computers or for any other reason that you want to prevent users from persisting
        /// their credentials. If this flag is set when a call to CredUIPromptForCredentials is made,
        /// users are not allowed to choose persistence options.
        /// </summary>
        DO_NOT_PERSIST = 0x00002,

        REQUEST_ADMINISTRATOR = 0x00004,

        /// <summary>
        /// This flag has no effect in Windows Vista and later operating systems. Indicates that only
        /// credentials from certificates should be enumerated. 
        /// </summary>
        EXCLUDE_CERTIFICATES = 0x00008,

        /// <summary>
        /// This flag has no effect in Windows Vista and later operating systems. Pass this flag to
        /// restrict credentials enumeration and the Options button to credentials stored in smart
        /// cards or matching certificates.
        /// </summary>
        REQUIRE_CERTIFICATE = 0x00010,

        /// <summary>
        /// Show the save check box, but do not check it by default. Applications should use the save
        /// check box to allow users to preserve credentials across user logons. This flag modifies the
        /// default behavior of CredUIPromptForCredentials to show the save check box only if the credential
        /// manager is activate.
        /// </summary>
        SHOW_SAVE_CHECK_BOX = 0x00040,

        /// <summary>
        /// Always display the dialog box even when the credentials are provided. An application can use
        /// this flag to provide the user with the option whether or not to persist the credentials instead
        /// of accepting the default policy of CredUIPromptForCredentials.
        /// </summary>
        ALWAYS_SHOW_UI = 0x00080,

        /// <summary>
        /// Require a smart card. This flag increases the security of the credential-gathering process but
        /// decreases the number of clients that can be authenticated successfully. This flag requires
        /// clients to have a smart card reader and any middleware that a smart card requires.
        /// </summary>
        REQUIRE_SMARTCARD = 0x00100,

        /// <summary>
        /// Allows the client to provide a password only.
        /// </summary>
        PASSWORD_ONLY_OK = 0x00200,

        /// <summary>
        /// This flag has no effect in Windows Vista and later operating systems. Validate the user name
        /// for proper format. Since all validation is done by the server, it is preferable to not set this
        /// flag and let the server validate user names for format
        /// </summary>
        VALIDATE_USERNAME = 0x00400,

        /// <summary>
        /// This flag has no effect in Windows Vista and later operating systems. When the user
        /// name is complete, no authentication package name is required to be specified. This allows an edit
        /// control that accepts an optional authentication package name to be qualified as only a user name edit
        /// control. Setting this flag causes the UI to complete the user name before validating it.
        /// </summary>
        COMPLETE_USERNAME = 0x00800,

        PERSIST = 0x001000,

        SERVER_CREDENTIAL = 0x004000,
        EXPECT_CONFIRMATION = 0x020000,
        GENERIC_CREDENTIALS = 0x040000,
        USERNAME_TARGET_CREDENTIALS = 0x080000,
        KEEP_USERNAME = 0x100000,
    }

    /// <summary>
    /// Field order and types must match the native CREDUI_INFO layout. cbSize is filled in by
    /// PromptForCredentials before the call.
    /// </summary>
    struct CREDUI_INFO
    {
        public int cbSize;
        public IntPtr hwndParent;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszMessageText;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszCaptionText;
        public IntPtr hbmBanner;
    }

    /// <summary>
    /// Values match the native CRED_TYPE constants passed to CredDelete.
    /// </summary>
    enum CRED_TYPE
    {
        GENERIC = 0x01,
        DOMAIN_PASSWORD = 0x02,
        DOMAIN_CERTIFICATE = 0x03,
        DOMAIN_VISIBLE_PASSWORD = 0x04,
    }

    enum CredentialSaveOptions
    {
        ForceSave = 0,
        AllowSave = 1,
        DoNotAllowSave = 2
    }
    enum CredentialState
    {
        Good = 0,
        Bad = 1,
        UnknownNoSave = 2,
        UnknownSavePending = 3,
        Cancelled = 4
    }

    /// <summary>
    /// Values are the Win32 error codes returned by the credui functions; codes not listed here
    /// still come back as unnamed enum values.
    /// </summary>
    enum CredUIReturnCodes
    {
        NO_ERROR = 0,
        ERROR_CANCELLED = 1223, // Dialog box is canceled
        ERROR_NO_SUCH_LOGON_SESSION = 1312, // A specified logon session does not exist.
        ERROR_NOT_FOUND = 1168, // Element is not found.
        ERROR_INVALID_ACCOUNT_NAME = 1315, // A specified name string is not in the proper format
        ERROR_INSUFFICIENT_BUFFER = 122, // Data area passed to a system call is too small
        ERROR_INVALID_PARAMETER = 87, // Parameter is incorrect:
        ERROR_INVALID_FLAGS = 1004, // Invalid flags
    }

    class CredentialsPrompt
    {
        /// <summary>
        /// Every buffer is sized to 100 characters, and the same value is passed as its maximum
        /// length. The native call fails with ERROR_INSUFFICIENT_BUFFER if a value does not fit.
        /// </summary>
        private const int MAX_USER_NAME = 100;
        private const int MAX_PASSWORD = 100;
        private const int MAX_DOMAIN = 100;

        #region Win32 APIs
        [DllImport("credui", EntryPoint = "CredUIPromptForCredentialsW", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO creditUR,
            string targetName,
            IntPtr reserved1,
            int iError,
            System.Text.StringBuilder userName,
            int maxUserName,
            System.Text.StringBuilder password,
            int maxPassword,
            ref int iSave,
            CREDUI_FLAGS flags);


        [DllImport("credui", EntryPoint = "CredUIParseUserNameW", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIParseUserName(string userName,
            StringBuilder user,
            int userMaxChars,
            StringBuilder domain,
            int domainMaxChars);

        [DllImport("credui", EntryPoint = "CredUIConfirmCredentialsW", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIConfirmCredentials(string targetName, bool confirm);

        [DllImport("AdvApi32", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string targetName, CRED_TYPE Type, int flags);

        [DllImport("Gdi32", CharSet = CharSet.Auto)]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion

        /// <summary>
        /// Shows the system credential dialog. userName, password and save are always overwritten,
        /// even when the user cancels; in that case the returned code is ERROR_CANCELLED and the
        /// strings are empty.
        /// </summary>
        public static CredUIReturnCodes PromptForCredentials(ref CREDUI_INFO creditUI,
                                                        string targetName,
                                                        int netError,
                                                        ref string userName,
                                                        ref string password,
                                                        ref bool save,
                                                        CREDUI_FLAGS flags)
        {
            StringBuilder userPassword = new StringBuilder(MAX_PASSWORD);
            StringBuilder user = new StringBuilder(MAX_USER_NAME);
            // The native API takes the save flag as an int, so true becomes 1 and false becomes 0,
            // and any nonzero result becomes true again.
            int intSave = Convert.ToInt32(save);

            // The API checks cbSize against the structure size; without it the call fails.
            creditUI.cbSize = Marshal.SizeOf(creditUI);

            CredUIReturnCodes returnCode = CredUIPromptForCredentials(ref creditUI,
                                                        targetName,
                                                        IntPtr.Zero,
                                                        netError,
                                                        user,
                                                        MAX_USER_NAME,
                                                        userPassword,
                                                        MAX_PASSWORD,
                                                        ref intSave,
                                                        flags);

            save = Convert.ToBoolean(intSave);
            userName = user.ToString();
            password = userPassword.ToString();

            return returnCode;
        }

        /// <summary>
        /// Splits a qualified name into user and domain parts using the native parser. Both parts
        /// are always overwritten, even when a non-zero code is returned.
        /// </summary>
        public static CredUIReturnCodes ParseUserName(string userName, ref string userPart, ref string domainPart)
        {
            StringBuilder user = new StringBuilder(MAX_USER_NAME);
            StringBuilder domain = new StringBuilder(MAX_DOMAIN);

            CredUIReturnCodes returnCode = CredUIParseUserName(userName, user, MAX_USER_NAME, domain, MAX_DOMAIN);
            userPart = user.ToString();
            domainPart = domain.ToString();

            return returnCode;
        }

        /// <summary>
        /// Tells the credential manager whether the credentials for target worked, which decides
        /// whether pending saved credentials are kept.
        /// </summary>
        public static CredUIReturnCodes ConfirmCredentials(string target, bool confirm)
        {
            return CredUIConfirmCredentials(target, confirm);
        }

        /// <summary>
        /// Throws instead of returning a code. The message includes the last Win32 error, which is
        /// available because the import sets SetLastError.
        /// </summary>
        public static void DeleteCredential(string target, CRED_TYPE credentialType)
        {
            if (CredDelete(target, credentialType, 0) == false)
            {
                throw new System.InvalidOperationException(
                    string.Format("Failed to delete credential [{0}] from credential manager.  Error code: {1}",
                        target,
                        Marshal.GetLastWin32Error()));
            }
        }
    }
}
