/*
 * Decides whether a file carries an embedded signature from one specific publisher.
 * IsSignedByTrustedPublisher opens the file's signed message through crypt32's CryptQueryObject.
 * It then copies out the encoded PKCS#7 bytes with a size-then-fill pair of calls and decodes them
 * with SignedCms. A file passes only if the signature verifies, a signer's subject and issuer
 * contain the two fixed name strings, and IsChainValid builds a chain for that signer. Every
 * failure, including exceptions, yields false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

internal class SignatureVerifier
{
    /// <summary>
    /// Matched as a substring of the certificate Subject, so the attribute order and quoting must
    /// match exactly how .NET formats the name, while extra attributes around it still pass.
    /// </summary>
    private const string CverSubjectString = "E=signing@vendor.example, CN=ООО Пример Софт, O=ООО Пример Софт, STREET=\"ул Примерная, 1 кв 1\", L=Примерград";
    /// <summary>
    /// Compared against the Issuer field, which names the CA that directly issued the signing
    /// certificate.
    /// </summary>
    private const string CodeSignCaString = "CN=GlobalSign GCC R45 EV CodeSigning CA 2020, O=GlobalSign nv-sa, C=BE";
    
    /// <summary>
    /// Prevents the JIT from inlining this method into its callers.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsSignedByTrustedPublisher(string filePath)
    {
        var certHandle = IntPtr.Zero;
        IntPtr storeHandle = IntPtr.Zero;
        IntPtr messageHandle = IntPtr.Zero;
        int contentType = 0, formatType = 0, msgEncoding = 0;
        // The content mask accepts every content type listed below, and the handles are filled
        // only on success. A file that cannot be parsed as any accepted object, such as an
        // unsigned file, returns false before any handle needs closing.
        if (!NativeCrypt32.CryptQueryObject(CertQueryConstants.CertQueryObjectFile, filePath, CertQueryConstants.CertQueryExpectedContentMask, CertQueryConstants.CertQueryFormatFlagAll, 0, ref msgEncoding, ref contentType, ref formatType, ref storeHandle, ref messageHandle, ref certHandle))
        {
            return false;
        }
        // The try starts only after a successful query, so the finally block closes handles that
        // actually exist.
        try 
        {
            int dataLength = 0;

            // This first call passes a null buffer, so it only reports the required byte count in
            // dataLength.
            if (!NativeCrypt32.CryptMsgGetParam(messageHandle, CertQueryConstants.CmsgEncodedMessage, 0, null, ref dataLength))
            {
                return false;
            }
            byte[] pkcsData = new byte[dataLength];
            // The second call fills a buffer sized from the first call's count.
            NativeCrypt32.CryptMsgGetParam(messageHandle, CertQueryConstants.CmsgEncodedMessage, 0, pkcsData, ref dataLength);
            SignedCms signedCms = new SignedCms();

            signedCms.Decode(pkcsData);
            // Passing true verifies only the signature and skips certificate validation, which
            // IsChainValid handles instead. A mismatch throws and is turned into false by the
            // catch below.
            signedCms.CheckSignature(true); // filtering out tempered files signatures.
            foreach (SignerInfo signer in signedCms.SignerInfos)
            {
                var x509Cert = signer.Certificate;
                // A signer whose certificate is not included in the message cannot be matched
                // against the name strings, so it is skipped.
                if (x509Cert == null)
                {
                    continue;
                }
                
                // filtering out empty or other company signed files
                if (x509Cert.Subject.Contains(CverSubjectString) && x509Cert.Issuer.Contains(CodeSignCaString)
                    && IsChainValid(x509Cert, signedCms.Certificates))
                {
                    // One matching signer is enough, and any remaining signers are not examined.
                    return true;
                }
            }

            return false;
        }
        catch (Exception)
        {
            // Any exception, such as malformed encoding or a failed signature check, reports the
            // file as not signed instead of propagating.
            return false;
        }
        finally
        {
            // These calls run after every return inside the try, releasing the message and store
            // opened by CryptQueryObject.
            NativeCrypt32.CryptMsgClose(messageHandle);
            NativeCrypt32.CertCloseStore(storeHandle, 0);
        }
    }

    /// <summary>
    /// Adds the message's embedded certificates as extra intermediates, skips revocation checks and
    /// ignores expiry. A signature made with a now-expired certificate still passes, but Build
    /// still requires the chain to end at a root the machine trusts.
    /// </summary>
    private static bool IsChainValid(X509Certificate2 certificate, X509Certificate2Collection extraCertificates)
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.ExtraStore.AddRange(extraCertificates);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
        return chain.Build(certificate);
    }

    /// <summary>
    /// P/Invoke declarations for crypt32. With SetLastError set, the Win32 error code after a false
    /// return is available from Marshal.GetLastWin32Error.
    /// </summary>
    private static class NativeCrypt32
    {
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptQueryObject(
            int dwObjectType,
            [MarshalAs(UnmanagedType.LPWStr)] string pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            ref int pdwMsgAndCertEncodingType,
            ref int pdwContentType,
            ref int pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            ref IntPtr ppvContext);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptMsgGetParam(
            IntPtr hCryptMsg,
            int dwParamType,
            int dwIndex,
            byte[] pvData,
            ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptMsgClose(
            IntPtr hCryptMsg);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CertCloseStore(
            IntPtr hCertStore,
            int dwFlags);
    }

    /// <summary>
    /// crypt32 flag values, of which only the four public constants are passed to the API.
    /// </summary>
    private static class CertQueryConstants
    {
        public const int CertQueryObjectFile = 1;

        private const int ExpectedFormatTypeFlagsX509Asn = 1;

        private const int ExpectedFormatTypeFlagsPkcs7Asn = 2;

        private const int ExpectedFormatTypeFlagsPkcs10Asn = 3;

        private const int ExpectedFormatTypeFlagsPkixPkpko = 4;

        private const int ExpectedFormatTypeFlagsPkixPkcsAttribCert = 5;

        private const int ExpectedFormatTypeFlagsPkixPfx = 6;

        private const int ExpectedFormatTypeFlagsPkcs10StringAsn = 7;

        private const int ExpectedFormatTypeFlagsPkcs7StringAsn = 8;

        private const int ExpectedFormatTypeFlagsX509StringAsn = 9;

        private const int ExpectedFormatTypeFlagsHex = 10;

        private const int ExpectedFormatTypeFlagsHexAsciiFormat = 11;

        private const int ExpectedFormatTypeFlagsBase64 = 12;

        private const int ExpectedFormatTypeFlagsBase64Header = 13;

        private const int ExpectedContentTypeFlagsCert = 2;

        private const int ExpectedContentTypeFlagsCrl = 4;

        private const int ExpectedContentTypeFlagsCtl = 8;

        private const int ExpectedContentTypeFlagsSerializedStore = 16;

        private const int ExpectedContentTypeFlagsSerializedCert = 32;

        private const int ExpectedContentTypeFlagsSerializedCrl = 64;

        private const int ExpectedContentTypeFlagsPkcs7SignedX = 128;

        private const int ExpectedContentTypeFlagsPkcs10 = 256;

        private const int ExpectedContentTypeFlagsPfx = 512;

        private const int ExpectedContentTypeFlagsCertPair = 1024;

        private const int ExpectedContentTypeFlagsPkcs7Signed = 2048;

        private const int ExpectedContentTypeFlagsPkcs7SignedEmbed = 4096;

        private const int ExpectedContentTypeFlagsPkcs7UnsignedEmbed = 8192;

        /// <summary>
        /// Equals the sum of the content-type flags from 2 through 8192 above, so every listed
        /// content type is accepted.
        /// </summary>
        public const int CertQueryExpectedContentMask = 16382;

        private const int CryptQueryObjectFlagsNone = 1;

        private const int CryptQueryObjectFlagsTypeStore = 2;

        private const int CryptQueryObjectFlagsTypeCertificate = 3;

        private const int CryptQueryObjectFlagsSaveEmbedded = 2;

        private const int CryptQueryObjectFlagsEncodedItemsContainsType = 4;

        private const int CryptQueryObjectFlagsEncodedItemsContainsContent = 8;

        public const int CertQueryFormatFlagAll = 14;

        public const int CmsgEncodedMessage = 29;
    }
}
