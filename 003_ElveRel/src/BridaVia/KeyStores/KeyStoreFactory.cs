/*
 * Opens a key store from a file name or an in-memory blob by trying the known container formats
 * until one constructs. openKeyFile accepts either a plain path or a query string starting with
 * '?', whose KS, libs and name values extractParam pulls out. With PKCS11 it opens a token store;
 * with FILE it uses the name value as the path. File stores are picked by extension first, then by
 * trying PKCS#12, ZS2, DAT and JKS in turn. Each try is checked with getSlotInfo(0), so a store
 * without slot 0 counts as a failure.
 */
using System;
using System.IO;

using BridaVia.Algorithms;
using BridaVia.Transport;


namespace BridaVia.KeyStores
{
    internal class KeyStoreFactory
    {
        private CryptoAlgorithmFactory algs;

	    public KeyStoreFactory(CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
        }

        /// <summary>
        /// Returns the value of pm in a query string such as "?KS=FILE&amp;name=a.pfx", or "" when
        /// it is absent or empty. Scanning starts at index 1 to skip the '?'. Each segment is
        /// tested for pm followed by '=', otherwise the scan jumps past the next '&amp;'. Names are
        /// compared ignoring ASCII case by OR-ing each char with 0x20. For pm "ks", the match at
        /// index 1 sets start to 4, and the value runs to the '&amp;' at index 8, giving "FILE".
        /// </summary>
        private string extractParam(string qstr, string pm)
        {
            int len = qstr.Length, m = pm.Length, start = 0;

            for (int i = 1; i < len; i++)
            {
                // Matching xxx=?&
                if (i + m < len && qstr[i+m] == '=')
                {
                    int res = 0;
                    for (int j = 0; j < m; j++)
                        res |= (qstr[i+j] | ' ') ^ (pm[j] | ' ');
                    if (res == 0)
                    {
                        start = i + m + 1;
                        break;
                    }
                }
                // Skip to next '&', then continue matching
                while (i < len && qstr[i] != '&')
                    i++;
            }

            // No parameter found by looping
            if (start == 0)
                return "";

            int end = start;
            while (end < qstr.Length && qstr[end] != '&')
                end++;

            return qstr.Substring(start, end - start);
        }


        public virtual KeyStore openKeyFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new KeyStoreNotFoundException();

            if (fileName[0] == '?')
            {
                String ksArg = extractParam(fileName, "KS");
                // KS values are compared exactly, so "pkcs11" is rejected even though parameter
                // names ignore case.
                if (ksArg.Equals("PKCS11"))
                {
                    String libs = extractParam(fileName, "libs");
                    try
                    {
                        return new KeyStorePKCS11(libs);
                    }
                    catch (KeyStoreNotFoundException e)
                    {
                        throw e;
                    }
                    catch (KeyStoreException e)
                    {
                        // Other store errors from the token constructor become not-found, keeping
                        // the original as the inner exception.
                        throw new KeyStoreNotFoundException("", e);
                    }
                }
                else if (ksArg.Equals("FILE"))
                {
                    fileName = extractParam(fileName, "name");
                }
                else
                    throw new KeyStoreNotFoundException(ksArg, new DsInvalidParamException());
            }

            if (!File.Exists(fileName))
                throw new KeyStoreNotFoundException();

            // Files larger than 5120000 bytes are rejected before any parsing.
            if (new FileInfo(fileName).Length > 5120000)
                throw new KeyStoreNotFoundException("oversize",
                    new DsDataCorruptedException());

            // Determine by the extension what to do
            try
            {
                FileInfo fi = new FileInfo(fileName);
                string ext = fi.Extension.ToLower().Trim();
                if (ext.Length > 0)
                {
                    // The extension is tested as a substring of the list, so both .pfx and .p12
                    // select PKCS#12. getSlotInfo(0) makes a store without slot 0 fail at this
                    // point.
                    if (".pfx,.p12".Contains(ext))
                    {
                        KeyStore os = new KeyStorePKCS12(fileName, algs);
                        os.getSlotInfo(0);
                        return os;
                    }
                    else if (".dat".Contains(ext))
                    {
                        KeyStore os = new KeyStoreDAT(fileName, algs);
                        os.getSlotInfo(0);
                        return os;
                    }
                    else if (".zs2".Contains(ext))
                    {
                        KeyStore os = new KeyStoreZS2(fileName, algs);
                        os.getSlotInfo(0);
                        return os;
                    }
                    else if (".jks".Contains(ext))
                    {
                        KeyStore os = new KeyStoreJKS(fileName, algs);
                        os.getSlotInfo(0);
                        return os;
                    }
                }
            }
            catch
            {
                // Continue below
            }

            // Otherwise try one by one, take the first which succeeds
            try
            {
                // Any exception from the extension path, or an unrecognised extension, leads here.
                // The first format that constructs and reports slot 0 is returned.
                KeyStore os = new KeyStorePKCS12(fileName, algs);
                os.getSlotInfo(0);
                return os;
            }
            catch (Exception)
            {
            }

            try
            {
                KeyStore os = new KeyStoreZS2(fileName, algs);
                os.getSlotInfo(0);
                return os;
            }
            catch (Exception)
            {
            }

            try
            {
                KeyStore os = new KeyStoreDAT(fileName, algs);
                os.getSlotInfo(0);
                return os;
            }
            catch (Exception)
            {
            }

            try
            {
                KeyStore os = new KeyStoreJKS(fileName, algs);
                os.getSlotInfo(0);
                return os;
            }
            catch (Exception)
            {
            }

            throw new KeyStoreNotFoundException("unrecognized",
                new DsDataCorruptedException());
        }


        /// <summary>
        /// Tries the PKCS#12, ZS2 and JKS parsers, then the DAT pair. Only DsDataCorruptedException
        /// moves on to the next format; any other exception reaches the caller.
        /// </summary>
        public virtual KeyStore openKeyData(byte[] keyBlob)
        {
            // Try to decode content as PKCS#12 container
            try
            {
                return new KeyStorePKCS12(keyBlob, algs);
            }
            catch (DsDataCorruptedException)
            {
            }

            try
            {
                return new KeyStoreZS2(keyBlob, algs);
            }
            catch (DsDataCorruptedException)
            {
            }

            try
            {
                return new KeyStoreJKS(keyBlob, algs);
            }
            catch (DsDataCorruptedException)
            {
            }

            // Try to decode container as Key6/11 pair
            try
            {
                // keyBlob0 may as well contain both blobs to decode
                byte[] key11Blob = null;
                // A blob over 64 bytes that starts with a DER SEQUENCE shorter than the whole blob
                // is split in two. For example, 300 bytes whose first element totals 200 give a
                // 200-byte key blob and a 100-byte companion. Array.Resize assigns a new array, so
                // the caller's array is not changed.
                if (keyBlob.Length > 0x40 && keyBlob[0] == 0x30 &&
                    Ddec.DerGetTotalSize(keyBlob) < keyBlob.Length)
                {
                    int keyBlob0Size = Ddec.DerGetTotalSize(keyBlob);
                    key11Blob = new byte[keyBlob.Length - keyBlob0Size];
                    Array.Copy(keyBlob, keyBlob0Size, key11Blob, 0, keyBlob.Length - keyBlob0Size);
                    Array.Resize<byte>(ref keyBlob, keyBlob0Size);
                }
                return new KeyStoreDAT(keyBlob, key11Blob, algs);
            }
            catch (DsDataCorruptedException)
            {
            }

            throw new KeyStoreNotFoundException("unrecognized",
                new DsDataCorruptedException());
        }
    }
}
