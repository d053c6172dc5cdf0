// Stand-in for rcModule, the native helper that SelnoRen (SecDatabaseAccessIdentity) wraps to
// obtain the access token of the identity the console database is accessed as. The real module
// can't be had; this stand-in has only the members SelnoRen calls.
//
// Decisions:
// - The access token is the token of the current process identity (WindowsIdentity.GetCurrent(),
//   which Mono also supports: there the token is the user id). No other account is logged on, so
//   impersonating it changes nothing; the SQL Server stand-in is reached with a SQL login.
// - applicationName and applicationVersion only say who asks; the stand-in holds no per
//   application accounts, so they don't change the token.
// - lastError is 0 on success, otherwise the HRESULT of the failure; the token is then zero.
// - The holder is unmanaged memory (LocalSecAlloc) that keeps a GCHandle to the identity that
//   owns the token, so the token stays valid until ClearAccessToken.
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace rcModule
{
    /// <summary>
    /// Holds the access token of the database user and the error of the last token operation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DatabaseAccessTokenHolder
    {
        public IntPtr accessToken;

        public IntPtr tokenOwner;

        public int lastError;
    }

    /// <summary>
    /// Allocates and frees token holders in unmanaged memory.
    /// </summary>
    public static unsafe class LocalSecAlloc
    {
        public static DatabaseAccessTokenHolder* AllocatePointer()
        {
            var holder = (DatabaseAccessTokenHolder*)Marshal.AllocHGlobal(sizeof(DatabaseAccessTokenHolder));
            *holder = default(DatabaseAccessTokenHolder);
            return holder;
        }

        public static void DisposePointer(DatabaseAccessTokenHolder* holder)
        {
            if (holder != null)
            {
                Marshal.FreeHGlobal((IntPtr)holder);
            }
        }
    }

    /// <summary>
    /// Fills and clears the access token of a holder.
    /// </summary>
    public static unsafe class NativeAccessTokenManager
    {
        /// <summary>
        /// Puts the token of the database user into the holder.
        /// </summary>
        /// <returns>True when the holder has a token; otherwise lastError says why not.</returns>
        public static bool GetAccessToken(DatabaseAccessTokenHolder* holder, string applicationName, string applicationVersion)
        {
            ClearAccessToken(holder);
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                holder->tokenOwner = GCHandle.ToIntPtr(GCHandle.Alloc(identity));
                holder->accessToken = identity.Token;
                holder->lastError = 0;
                return true;
            }
            catch (Exception exception)
            {
                holder->lastError = exception.HResult;
                return false;
            }
        }

        /// <summary>
        /// Releases the token of the holder; lastError is kept.
        /// </summary>
        public static void ClearAccessToken(DatabaseAccessTokenHolder* holder)
        {
            if (holder->tokenOwner != IntPtr.Zero)
            {
                GCHandle handle = GCHandle.FromIntPtr(holder->tokenOwner);
                ((WindowsIdentity)handle.Target).Dispose();
                handle.Free();
            }

            holder->tokenOwner = IntPtr.Zero;
            holder->accessToken = IntPtr.Zero;
        }
    }
}
