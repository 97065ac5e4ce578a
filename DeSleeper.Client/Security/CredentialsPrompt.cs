/*
 * Wraps the Windows credential UI and credential manager through P/Invoke. PromptForCredentials
 * shows the credential dialog and copies the entered user name, password and save choice back
 * through ref arguments. ParseUserName splits a full user name into user and domain parts, and
 * ConfirmCredentials reports back whether prompted credentials worked. These three return the
 * native return code instead of throwing, while DeleteCredential removes a stored credential and
 * throws on failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using WakeOnLanClient.Security;

namespace DeSleeper.Client.Security
{
    class CredentialsPrompt
    {
        /// <summary>
        /// Buffer sizes, in characters, passed to the native calls alongside each StringBuilder so
        /// the calls know how much they may write.
        /// </summary>
        const int MAX_USER_NAME = 100;
        const int MAX_PASSWORD = 100;
        const int MAX_DOMAIN = 100;

        [DllImport( "credui", CharSet=CharSet.Unicode )]
        static extern CredUIReturnCodes CredUIPromptForCredentials( 
            ref CREDUI_INFO creditUR,
            string targetName,
            IntPtr reserved1,
            int iError, 
            StringBuilder userName,
            int maxUserName,
            StringBuilder password,
            int maxPassword,
            ref int iSave,
            CREDUI_FLAGS flags
            );


        [DllImport( "credui", CharSet=CharSet.Unicode )]
        static extern CredUIReturnCodes CredUIParseUserName(
            string userName,
            StringBuilder user,
            int userMaxChars,
            StringBuilder domain,
            int domainMaxChars
            );
    
        [DllImport( "credui", CharSet=CharSet.Unicode )]
        static extern CredUIReturnCodes CredUIConfirmCredentials(
                string targetName,
                bool confirm
            );

        [DllImport("AdvApi32", SetLastError=true, CharSet=CharSet.Unicode)]
        static extern bool CredDelete(string targetName, CRED_TYPE Type, int flags);

	    [DllImport("Gdi32", CharSet=CharSet.Auto)]
	    static extern bool DeleteObject( IntPtr hObject );

        public static CredUIReturnCodes  PromptForCredentials( 
            ref CREDUI_INFO creditUI,
            string targetName,
            int netError,
            ref string userName,
            ref string password,
            ref bool save,
            CREDUI_FLAGS flags
            )
        {
            StringBuilder userSB = new StringBuilder(MAX_USER_NAME);
            StringBuilder pwSB = new StringBuilder(MAX_PASSWORD);
            // The native call takes the save flag as an int, so the bool goes in as 0 or 1 and
            // comes back through the same variable.
            int iSave = Convert.ToInt32( save );
       
            // The native structure must carry its own size; setting it here means callers need not
            // fill it in.
            creditUI.cbSize = Marshal.SizeOf( creditUI );
       
            CredUIReturnCodes rc = CredUIPromptForCredentials(  
                ref creditUI,
                targetName,
                IntPtr.Zero,
                netError,
                userSB,
                MAX_USER_NAME, 
                pwSB,
                MAX_PASSWORD,
                ref iSave,
                flags
                ); 
            save = Convert.ToBoolean( iSave );

            // The outputs are copied from the buffers regardless of rc, so callers can tell
            // success from cancellation only by the return code.
            userName = userSB.ToString();
            password = pwSB.ToString();
            return rc;
        }

        public static CredUIReturnCodes ParseUserName(
            string userName,
            ref string userPart,
            ref string domainPart
            )
        {
            StringBuilder userSB = new StringBuilder(MAX_USER_NAME);
            StringBuilder domainSB = new StringBuilder(MAX_DOMAIN);
            CredUIReturnCodes rc = CredUIParseUserName( userName, userSB, MAX_USER_NAME, domainSB, MAX_DOMAIN);
            userPart = userSB.ToString();
            domainPart = domainSB.ToString();
            return rc;
        }

        public static CredUIReturnCodes ConfirmCredentials(
            string target,
            bool confirm
            )
        {
            return CredUIConfirmCredentials( target, confirm );
        }

        public static void DeleteCredential(string target, CRED_TYPE credentialType )
        {
            // CredDelete reports failure by returning false, so the Win32 error captured through
            // SetLastError is put into the exception message.
            if( !CredDelete( target, credentialType, 0 ))
                throw new InvalidOperationException( 
                    string.Format( 
                    "Failed to delete credential [{0}] from credential manager.  Error code: {1}", 
                    target, 
                    Marshal.GetLastWin32Error() 
                    ) 
                    );
        }
    }
}
