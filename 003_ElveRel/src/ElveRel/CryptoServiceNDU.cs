/*
 * Lists DSTU 4145-2002 certificates from the current user's Windows "My" store and signs data with
 * one of them. GetCertificateList_BRIDAVIA_X509 and Init both filter through IsSigningCert. Only a
 * certificate with a private key, the DSTU4145_OID public key algorithm and a key usage that
 * allows digital signature is offered or accepted. Init puts the chosen store certificate into the
 * shared static CERT, which SignData then uses. Until Init succeeds, SignData fails. Errors come
 * back through strError with a false or null result, except that a store that cannot be opened
 * throws from Open.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace ElveRel
{
    /// <summary>
    /// Носій ключа - сховище сертифікатів Windows (X509Store "My"): сертифікати ДСТУ 4145-2002 з закритим
    /// ключем, підпис засобами криптопровайдера, зареєстрованого для сертифіката
    /// </summary>
    public static class CryptoServiceNDU
    {
        private const string DSTU4145_OID = "1.2.804.2.1.1.1.1.3.1.1";
        private const string GOST34311_OID = "1.2.804.2.1.1.1.1.2.1";

        /// <summary>
        /// Shared signer for the whole process. It is set only by a successful Init and read by
        /// SignData.
        /// </summary>
        public static X509Certificate2 CERT = null;

        /// <summary>
        /// Сертифікати сховища з закритим ключем, алгоритмом ДСТУ 4145-2002 і дозволом цифрового підпису
        /// </summary>
        public static List<BridaVia.Certificate> GetCertificateList_BRIDAVIA_X509()
        {
            List<BridaVia.Certificate> lst = new List<BridaVia.Certificate>();
            // new X509Store(StoreName.My) opens the current user's store. OpenExistingOnly makes
            // Open throw rather than create a missing store, and that exception is not caught
            // here.
            X509Store store = new X509Store(StoreName.My);
            store.Open(OpenFlags.OpenExistingOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    if (IsSigningCert(cert))
                        lst.Add(new BridaVia.Certificate(cert.RawData));
                }
            }
            finally
            {
                store.Close();
            }
            return lst;
        }

        private static bool IsSigningCert(X509Certificate2 cert)
        {
            if (!cert.HasPrivateKey || !cert.PublicKey.Oid.Value.Equals(DSTU4145_OID))
                return false;
            foreach (X509Extension ext in cert.Extensions)
            {
                // A certificate with no key usage extension, or one without the DigitalSignature
                // bit, falls through to false.
                if (ext is X509KeyUsageExtension && (ext as X509KeyUsageExtension).KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Носій - сертифікат сховища з тим самим відбитком: лише він має закритий ключ
        /// </summary>
        public static bool Init(X509Certificate2 cert, string pin, out string strError)
        {
            strError = string.Empty;
            if (cert != null)
            {
                X509Store store = new X509Store(StoreName.My);
                store.Open(OpenFlags.OpenExistingOnly);
                try
                {
                    // The caller's object may not carry the stored private key, so the store copy
                    // with the same thumbprint replaces it. If there is no match, cert becomes
                    // null and the check below rejects it.
                    X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false);
                    cert = found.Count > 0 ? found[0] : null;
                }
                finally
                {
                    store.Close();
                }
            }
            if (cert == null || !IsSigningCert(cert))
            {
                strError = "Сертифікат не має закритого ключа ДСТУ 4145-2002 для підпису";
                return false;
            }
            // The PIN only has to be non-empty. It is not handed to the provider here.
            if (string.IsNullOrEmpty(pin))
            {
                strError = "Не вказано PIN-код";
                return false;
            }
            CERT = cert;
            return true;
        }

        /// <summary>
        /// Підпис CMS SignedData з вкладеними даними
        /// </summary>
        public static byte[] SignData(byte[] rawData, out string strError)
        {
            strError = string.Empty;
            if (CERT == null)
            {
                strError = "Сертифікат підписувача відсутній.";
                return null;
            }
            try
            {
                // false means the signature is not detached, so rawData is embedded in the encoded
                // SignedData.
                SignedCms cms = new SignedCms(new ContentInfo(rawData), false);
                CmsSigner signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, CERT);
                signer.DigestAlgorithm = new Oid(GOST34311_OID);
                // silent is false, so the key's provider is allowed to show its own prompt, such
                // as a PIN dialog, during signing.
                cms.ComputeSignature(signer, false);
                return cms.Encode();
            }
            catch (Exception e)
            {
                // Any failure, including an unsupported digest or provider error, becomes a null
                // result with the exception message after this prefix.
                strError = "SignDataNDU: " + e.Message;
                return null;
            }
        }
    }
}
