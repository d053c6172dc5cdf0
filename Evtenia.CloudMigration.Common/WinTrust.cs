using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// WINTRUST_FILE_INFO: the file to verify. The structure is copied to unmanaged memory once
    /// (<see cref="Pointer"/>) and freed on Dispose, so it must outlive the WinVerifyTrust call.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    [ExcludeFromCodeCoverage]
    internal sealed class WintrustFileInfo : IDisposable
    {
        private readonly IntPtr knownSubject = IntPtr.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="WintrustFileInfo"/> class.
        /// </summary>
        /// <param name="filePath">Path of the file to verify</param>
        /// <param name="subject">Known subject type, Guid.Empty when not known</param>
        public WintrustFileInfo(string filePath, Guid subject)
        {
            if (subject != Guid.Empty)
            {
                this.knownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, this.knownSubject, false);
            }

            FileInfo fileInfo = new FileInfo
            {
                StructSize = (uint)Marshal.SizeOf(typeof(FileInfo)),
                FilePath = filePath,
                FileHandle = IntPtr.Zero,
                KnownSubject = this.knownSubject
            };
            this.Pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileInfo)));
            Marshal.StructureToPtr(fileInfo, this.Pointer, false);
        }

        /// <summary>Gets the unmanaged copy of the structure.</summary>
        internal IntPtr Pointer { get; private set; }

        /// <inheritdoc />
        public void Dispose()
        {
            if (this.Pointer != IntPtr.Zero)
            {
                Marshal.DestroyStructure(this.Pointer, typeof(FileInfo));
                Marshal.FreeHGlobal(this.Pointer);
                this.Pointer = IntPtr.Zero;

                if (this.knownSubject != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.knownSubject);
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FileInfo
        {
            public uint StructSize;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string FilePath;

            public IntPtr FileHandle;

            public IntPtr KnownSubject;
        }
    }

    /// <summary>
    /// WINTRUST_DATA for verifying one file without UI.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class WintrustData
    {
        private uint structSize = (uint)Marshal.SizeOf(typeof(WintrustData));
        private IntPtr policyCallbackData = IntPtr.Zero;
        private IntPtr sipClientData = IntPtr.Zero;
        private UiChoice uiChoice = UiChoice.NoUi;
        private RevocationCheckFlags revocationChecks = RevocationCheckFlags.None;
        private UnionChoice unionChoice = UnionChoice.File;
        private IntPtr fileInfo;
        private StateAction stateAction = StateAction.Ignore;
        private IntPtr stateData = IntPtr.Zero;
        private IntPtr urlReference = IntPtr.Zero;
        private TrustProviderFlags providerFlags;
        private UiContext uiContext = UiContext.Execute;

        /// <summary>
        /// Initializes a new instance of the <see cref="WintrustData"/> class.
        /// </summary>
        /// <param name="fileInfo">File to verify; must not be disposed before the verification ends</param>
        /// <param name="flags">Trust provider flags</param>
        public WintrustData(WintrustFileInfo fileInfo, TrustProviderFlags flags)
        {
            this.fileInfo = fileInfo.Pointer;
            this.providerFlags = flags;
        }
    }

    /// <summary>
    /// Native methods.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class NativeMethods
    {
        /// <summary>
        /// WinVerifyTrust from wintrust.dll.
        /// </summary>
        /// <param name="windowHandle">Parent window, IntPtr.Zero for none</param>
        /// <param name="actionId">Pointer to the action GUID</param>
        /// <param name="data">Pointer to the WINTRUST_DATA</param>
        /// <returns>0 when the file is trusted, otherwise an HRESULT</returns>
        [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        internal static extern int NativeWinVerifyTrust(IntPtr windowHandle, IntPtr actionId, IntPtr data);
    }
}
