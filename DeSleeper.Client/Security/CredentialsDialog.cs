using System;
using System.ComponentModel;
using System.Net;
using WakeOnLanClient.Security;

namespace DeSleeper.Client.Security
{
    /// <summary>
    /// The Windows credential prompt for one target (the wake up service's address). Credentials
    /// that are asked for again, or never confirmed, are reported to the credential manager as
    /// failed, so that it does not save them.
    /// </summary>
    internal class CredentialsDialog : IDisposable
    {
        private readonly string _target;

        private CredentialsDialog(string target)
        {
            _target = target;
        }

        public static CredentialsDialog CreateDialog(string target)
        {
            return new CredentialsDialog(target);
        }

        public CredentialState CredentialsState { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        /// <summary>
        /// Shows the prompt, owned by the given window, and keeps what the user entered.
        /// </summary>
        public void GetCredentials(IntPtr owner)
        {
            rejectPending();

            CREDUI_INFO info = new CREDUI_INFO
                                   {
                                       hwndParent = owner,
                                       pszCaptionText = "deSleeper",
                                       pszMessageText = String.Format("Enter your credentials for the wake up service at {0}.", _target)
                                   };
            string userName = String.Empty;
            string password = String.Empty;
            bool save = false;

            CredUIReturnCodes result = CredentialsPrompt.PromptForCredentials(ref info, _target, 0, ref userName, ref password, ref save,
                CREDUI_FLAGS.GENERIC_CREDENTIALS | CREDUI_FLAGS.ALWAYS_SHOW_UI | CREDUI_FLAGS.SHOW_SAVE_CHECK_BOX | CREDUI_FLAGS.EXPECT_CONFIRMATION);

            if(result == CredUIReturnCodes.ERROR_CANCELLED)
            {
                CredentialsState = CredentialState.Cancelled;
                return;
            }

            if(result != CredUIReturnCodes.NO_ERROR)
            {
                throw new Win32Exception((int) result);
            }

            // "DOMAIN\user" and "user@domain" are split; a bare user name has no domain.
            string user = null, domain = null;
            if(CredentialsPrompt.ParseUserName(userName, ref user, ref domain) != CredUIReturnCodes.NO_ERROR)
            {
                user = userName;
                domain = String.Empty;
            }

            Credentials = new NetworkCredential(user, password, domain);
            CredentialsState = save ? CredentialState.UnknownSavePending : CredentialState.UnknownNoSave;
        }

        /// <summary>
        /// Tells the credential manager that the credentials worked, which saves them if the user
        /// asked for it.
        /// </summary>
        public void ConfirmCredentials()
        {
            CredentialsPrompt.ConfirmCredentials(_target, true);
            CredentialsState = CredentialState.Good;
        }

        public void Dispose()
        {
            rejectPending();
        }

        private void rejectPending()
        {
            if(CredentialsState == CredentialState.UnknownNoSave || CredentialsState == CredentialState.UnknownSavePending)
            {
                CredentialsPrompt.ConfirmCredentials(_target, false);
                CredentialsState = CredentialState.Bad;
            }
        }
    }
}
