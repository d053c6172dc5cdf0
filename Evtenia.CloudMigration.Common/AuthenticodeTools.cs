using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

using log4net;

namespace Evtenia.CloudMigration.Common
{
    [ExcludeFromCodeCoverage]
    public static class AuthenticodeTools
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool IsTrusted(string fileName, string expectedPartialName, bool enableNameCheck = true, bool localRevocationCheckOnly = false)
        {
            Logger.DebugFormat("Verifying signature for: \"{0}\"", fileName);

            if (enableNameCheck)
            {
                try
                {
                    // Loads the certificate embedded in the signed file, and throws
                    // CryptographicException when the file is unsigned.
                    var cert = new X509Certificate2(fileName);
                    Logger.DebugFormat("Signature certificate issuer name: \"{0}\"", cert.IssuerName.Name);
                    Logger.DebugFormat("Signature certificate subject name: \"{0}\"", cert.SubjectName.Name);

                    // The name check only requires the expected words somewhere in the name
                    // (endOfName false), and a mismatch goes through the same catch that handles a
                    // bad certificate.
                    if (!CertificateNameExpected(cert, expectedPartialName, false))
                    {
                        throw new CryptographicException();
                    }
                }
                catch (CryptographicException)
                {
                    Logger.Error("Signature certificate is invalid or doesn't appear to belong to Evtenia.");
                    return false;
                }
            }

            // The action GUID passed to WinVerifyTrust.
            var actionId = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

            int result;

            using (WintrustFileInfo fileInfo = new WintrustFileInfo(fileName, Guid.Empty))
            {
                // RevocationCheckChain is added only when localRevocationCheckOnly is true.
                TrustProviderFlags flags = TrustProviderFlags.Safer | (localRevocationCheckOnly ? TrustProviderFlags.RevocationCheckChain : 0);
                WintrustData data = new WintrustData(fileInfo, flags);

                IntPtr ptrActionGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                IntPtr ptrData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WintrustData)));
                Marshal.StructureToPtr(actionId, ptrActionGuid, true);
                Marshal.StructureToPtr(data, ptrData, true);
                // Only a return of 0 counts as trusted; any other HRESULT, including an unsigned
                // file, returns false.
                result = NativeMethods.NativeWinVerifyTrust(IntPtr.Zero, ptrActionGuid, ptrData);
            }

            Logger.DebugFormat("Signature trust verification result: {0}", result);

            return 0 == result;
        }

        /// <summary>
        /// Returns true if the given certificate's name match the given name.
        /// 
        /// This uses a match with word boundaries so:
        ///   "foo bar", "foo", "foo" match
        ///   "fooa", "foo", "foo" do not match
        ///   "foo bar", "foo", "bar" match
        ///   "fooa bar", "foo", "bar" match
        ///   "foo barb", "foo", "bar" do not match
        /// 
        /// This also ignores case.
        /// </summary>
        /// <param name="cert">Certificate to check</param>
        /// <param name="expected">Expected name (not case-sensitive)</param>
        /// <param name="endOfName">When true, the expected name must be at the end of the certificate name.</param>
        /// <returns>True if the expected name appears as whole words in the certificate's name.</returns>
        public static bool CertificateNameExpected(X509Certificate2 cert, String expected, bool endOfName)
        {
            // Compares only the simple name, usually the CN, of the subject certificate, not of
            // the issuer.
            string certName = cert.GetNameInfo(X509NameType.SimpleName, false);
            Logger.DebugFormat("Certificate simple name: \"{0}\"", certName);

            if (string.IsNullOrWhiteSpace(certName))
            {
                return false;
            }

            //use a regex with word boundaries to check the simple name contains the expected name as whole words
            //this stops the certificate being named 'fnsophosa ltd' and still passing!
            StringBuilder nameToFind = new StringBuilder();
            nameToFind.Append("\\b");  //start of word
            // The expected text is escaped so characters like '.' in a company name match
            // literally.
            nameToFind.Append(Regex.Escape(expected.ToLowerInvariant()));
            nameToFind.Append(endOfName ? "$" : "\\b");  //end of word

            return Regex.Match(certName.ToLowerInvariant(), nameToFind.ToString()).Success;
        }
    }
}
