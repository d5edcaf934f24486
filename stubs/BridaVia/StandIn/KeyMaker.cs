// Stand-in for the outside BridaVia library: a helper of the stand-ins and test fixtures (not part of the real
// library) that makes DSTU 4145 keys, certificates and PKCS#12 containers in the form KeyStorePKCS12 reads.
using System;
using System.Collections.Generic;
using System.IO;
using BridaVia.KeyStores;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace BridaVia.StandIn
{
    /// <summary>A DSTU 4145 key pair: its PKCS#8 (for CryptoAlgorithmFactory.getSignerAlg) and its SubjectPublicKeyInfo.</summary>
    public sealed class KeyPair
    {
        public byte[] Pkcs8 { get; internal set; }
        public byte[] PublicKeyInfo { get; internal set; }
    }

    public static class KeyMaker
    {
        /// <summary>Key usage of a user certificate: digital signature and key agreement.</summary>
        public const int KU_USER = KeyUsage.DigitalSignature | KeyUsage.KeyAgreement;
        /// <summary>Key usage of a CA (or server) certificate: digital signature, certificate and CRL signing.</summary>
        public const int KU_CA = KeyUsage.DigitalSignature | KeyUsage.KeyCertSign | KeyUsage.CrlSign;

        /// <summary>A new key on the DSTU 4145 named curve of that index (0..9; 6 is the 257-bit curve).</summary>
        public static KeyPair NewKeyPair(int curve = 6)
        {
            DerObjectIdentifier curveOid = Dstu4145NamedCurves.GetOids()[curve];
            Dstu4145KeyPairGenerator gen = new Dstu4145KeyPairGenerator();
            gen.Init(new ECKeyGenerationParameters(Dstu4145NamedCurves.GetByOid(curveOid), Dstu.Random));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            ECPrivateKeyParameters priv = (ECPrivateKeyParameters)kp.Private;
            AlgorithmIdentifier algId = Dstu.CurveAlgId(curveOid);
            byte[] pkcs8 = PrivateKeys.PrivateKeyDstu4145.EncodePkcs8(algId, priv.D, Dstu.FieldBytes(priv.Parameters));
            return new KeyPair { Pkcs8 = pkcs8, PublicKeyInfo = new Algorithms.CryptolibAlgFactory().getSignerAlg(pkcs8, null, -1, null).getPublicKeyInfo() };
        }

        /// <summary>
        /// A certificate with subject OU and CN, signed by the issuer's key (self-signed when issuer is null) and carrying
        /// the key usage, subject key identifier (GOST 34.311 of the public key) and, if given, a CRL distribution point.
        /// </summary>
        public static byte[] NewCertificate(KeyPair subject, string ou, string cn, long serial, DateTime notBefore, DateTime notAfter,
            KeyPair issuer = null, byte[] issuerCert = null, string crlUri = null, int keyUsage = KU_USER)
        {
            X509Name name = new X509Name(new List<DerObjectIdentifier> { X509Name.OU, X509Name.CN }, new List<string> { ou, cn });
            SubjectPublicKeyInfo spki = SubjectPublicKeyInfo.GetInstance(Asn1Object.FromByteArray(subject.PublicKeyInfo));
            byte[] ski = Dstu.Hash(spki.PublicKey.GetOctets());
            X509Name issuerName = name;
            byte[] aki = ski;
            if (issuer == null) issuer = subject;
            else
            {
                Certificate ic = new Certificate(issuerCert);
                issuerName = ic.Structure.Subject;
                aki = ic.getSubjectKeyIdentifier();
            }
            X509ExtensionsGenerator ext = new X509ExtensionsGenerator();
            ext.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            ext.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(ski));
            if (aki != null) ext.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(aki));
            if ((keyUsage & KeyUsage.KeyCertSign) != 0) ext.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            if (crlUri != null)
                ext.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                    new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, crlUri))), null, null) }));
            AlgorithmIdentifier sigAlg = Dstu.AlgId(Dstu.OID_DSTU4145, null);
            V3TbsCertificateGenerator tbs = new V3TbsCertificateGenerator();
            tbs.SetSerialNumber(new DerInteger(serial));
            tbs.SetSignature(sigAlg);
            tbs.SetIssuer(issuerName);
            tbs.SetStartDate(new Time(notBefore.ToUniversalTime()));
            tbs.SetEndDate(new Time(notAfter.ToUniversalTime()));
            tbs.SetSubject(name);
            tbs.SetSubjectPublicKeyInfo(spki);
            tbs.SetExtensions(ext.Generate());
            TbsCertificateStructure tbsCert = tbs.GenerateTbsCertificate();
            PrivateKeys.PrivateKey key = new Algorithms.CryptolibAlgFactory().getSignerAlg(issuer.Pkcs8, null, -1, null);
            key.signatureUpdate(tbsCert.GetDerEncoded());
            return new X509CertificateStructure(tbsCert, sigAlg, new DerBitString(key.signatureGetAsRequest())).GetDerEncoded();
        }

        /// <summary>Writes a PKCS#12 container with the key and its certificate (then any chain certificates) under the password.</summary>
        public static void WritePkcs12(string path, string password, KeyPair key, byte[] certificate, string label = "key", params byte[][] chain)
        {
            Certificate cert = new Certificate(certificate);
            byte[] id = cert.getSubjectKeyIdentifier();
            List<KeyStorePKCS12.Item> certs = new List<KeyStorePKCS12.Item> { new KeyStorePKCS12.Item { cert = cert, label = label, localKeyId = id } };
            foreach (byte[] c in chain) certs.Add(new KeyStorePKCS12.Item { cert = new Certificate(c) });
            List<KeyStorePKCS12.Item> keys = new List<KeyStorePKCS12.Item> { new KeyStorePKCS12.Item { pkcs8 = key.Pkcs8, label = label, localKeyId = id } };
            File.WriteAllBytes(path, KeyStorePKCS12.Encode(password, keys, certs, new Algorithms.CryptolibAlgFactory()));
        }
    }
}
