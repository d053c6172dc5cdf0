using System;
using rcModule;

using System.Security.Principal;

namespace SelnoRen
{
    /// <summary>
    /// Owns the security user's identity and a native token holder, releasing both through Dispose.
    /// </summary>
    public class SecDatabaseAccessIdentity: IDisposable
    {

        //The user that the actions needs to be performed as (Security)
        private WindowsIdentity m_secDatabaseUserIdentity;
        //Native struct for holding the access token to the user.
        private unsafe DatabaseAccessTokenHolder* m_databaseAccessTokenHolder;

        /// <summary>
        /// Gets the access token of the security user that the given application accesses the
        /// database as, and the identity of that token. If no token is had, SecDatabaseUserIdentity
        /// stays null and LastError tells why.
        /// </summary>
        public unsafe SecDatabaseAccessIdentity(string applicationName, string applicationVersion)
        {
            m_databaseAccessTokenHolder = LocalSecAlloc.AllocatePointer();
            if (NativeAccessTokenManager.GetAccessToken(m_databaseAccessTokenHolder, applicationName, applicationVersion))
            {
                m_secDatabaseUserIdentity = new WindowsIdentity(m_databaseAccessTokenHolder->accessToken);
            }
        }

        //Destructor that clears the unmanaged resources. 
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected unsafe virtual void
        Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                if (m_secDatabaseUserIdentity != null)
                    m_secDatabaseUserIdentity.Dispose();
                //cleaning local access token handle
                if (m_databaseAccessTokenHolder != null)
                {
                    DatabaseAccessTokenHolder* tokenHolder = m_databaseAccessTokenHolder;
                    // The token is cleared before the holder memory is freed, because clearing
                    // reads through the holder.
                    NativeAccessTokenManager.ClearAccessToken(tokenHolder);
                    LocalSecAlloc.DisposePointer(tokenHolder);
                    // Nulling the field makes a repeated Dispose skip the token cleanup.
                    m_databaseAccessTokenHolder = null;
                }
            }
            else
            {
                if (m_secDatabaseUserIdentity != null)
                    m_secDatabaseUserIdentity.Dispose();
            }
        }

        /// <summary>
        /// getter of the SecDatabaseUserIdentity.
        /// </summary>
        public WindowsIdentity
        SecDatabaseUserIdentity
        {
            get
            {
                return m_secDatabaseUserIdentity;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        public unsafe int LastError
        {
            get
            {
                // Valid only while the token holder is set, which means before Dispose.
                return m_databaseAccessTokenHolder->lastError;
            }
        }
    }
}
