using System;
using BridaVia.Algorithms;

namespace ElveRel
{
    public static class cCryptor
    {
        /// <summary>
        /// Encrypt and Decrypt share this algorithm OID and one static factory.
        /// </summary>
        readonly static string EncAlgorithm = "1.2.804.2.1.1.1.1.1.1.3"; 
        // "DK 102-02-05/1.1:2010": З.3 1.2.804.2.1.1.1.1.1.1.3 "ДСТУ ГОСТ 28147:2009"
        
        readonly static CryptolibAlgFactory algFactory = new CryptolibAlgFactory(); 

        ///=====================================================================
        /// <summary>
        /// функція для створення пакетів з шифрованими даними для відправки в ЦОС
        /// </summary>
        /// <param name="rawInput">данні для шифрування</param>
        /// <param name="Key">ключ за допомогою якого буде зашифровано данні</param>
        /// <param name="strError">строка з помилкою</param>
        /// <returns>масив зашифрованих данних</returns>
        ///=====================================================================
        public static byte[] Encrypt(byte[] rawInput, byte[] Key, out string strError)
        {
            strError = string.Empty;
            
            try
            {
                byte[] encrypted = new byte[rawInput.Length];
                rawInput.CopyTo(encrypted, 0);

                // Encrypts a copy in place, so the output has the same length as the input. The
                // returned len is not used.
                ContentEncryptionAlg crypt = algFactory.getEncryptionAlg(
                EncAlgorithm, null, Key);

                Int32 len = 0;
                crypt.encrypt(encrypted, 0, encrypted.Length, out len);
                
                return encrypted;
            }
            catch (Exception e)
            {
                // Every failure, including a null input or a bad key, gives null with the message
                // in strError. The method never throws.
                strError = e.Message;
            }
            return null;
        }

        ///=====================================================================
        /// <summary>
        /// функція для шифровання - розшифрування данних
        /// </summary>
        /// <param name="rawInput">данні для розшифрування</param>
        /// <param name="Key">ключ за допомогою якого будуть розшифровано данні</param>
        /// <returns>масив розшифрованих данних</returns>
        ///=====================================================================
        public static byte[] Decrypt(byte[] rawInput, byte[] Key, out string strError)
        {
            // This mirrors Encrypt: same algorithm, same key handling, and the output is the same
            // length.
            strError = string.Empty;

            try
            {
                byte[] decrypted = new byte[rawInput.Length];
                rawInput.CopyTo(decrypted, 0);

                ContentEncryptionAlg crypt = algFactory.getEncryptionAlg(
                EncAlgorithm, null, Key);

                Int32 len = 0;
                crypt.decrypt(decrypted, 0, decrypted.Length, out len);
                return decrypted;
            }
            catch (Exception e)
            {
                strError = e.Message;
            }
            return null;
        }

    }



}
