/*
 * Packs objects for transport and unpacks them again: BinaryFormatter serialisation, GZip
 * compression, then encryption by an algorithm from the shared factory, keyed with the caller's
 * Key. Unpacking reverses the steps in the opposite order. The signed path serialises the object,
 * signs those bytes with the service chosen by tMediaType, and packs the signed result as a byte
 * array. The receiver decrypts it, reads that array by hand, verifies it and only then
 * deserialises. Most methods catch their own exceptions, report them through evtProcessError or
 * Trace, and return null. Separate Deflate helpers and a byte comparer sit alongside.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using BridaVia.Algorithms;
using ElveRel;
using TokenCommon = ElveRel.TokenCommon;
using System.Security.Cryptography.X509Certificates;
using BridaVia;

namespace Secure
{
	public static class CSecure
	{
        /// <summary>
        /// Object identifier string handed to the factory on every encrypt and decrypt call;
        /// packing and extracting only work as a pair when both sides use this same value and the
        /// same Key.
        /// </summary>
        private static readonly string EncAlgorithm = "1.2.804.2.1.1.1.1.1.1.3";

        /// <summary>
        /// One factory instance is shared by all static methods; each pack or extract call asks it
        /// for a fresh algorithm object bound to the given Key.
        /// </summary>
        private static readonly CryptolibAlgFactory algFactory = new CryptolibAlgFactory();

        /// <summary>
        /// Static, so a handler attached once receives failures from every caller. When no handler
        /// is attached, most methods write the message to Trace instead, while PackSignMsg and the
        /// ExtractSignMsg variants report only through this event.
        /// </summary>
        public static event ProcessErrorDelegate evtProcessError = null;

        /// <summary>
        /// Binds only the types that a message carries: the contract's data classes, DataTable (with the Version it
        /// writes) and lists of them; any other type in a received message stops its deserialisation.
        /// </summary>
        private sealed class MsgBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Type.GetType returns null when the named assembly or type cannot be resolved. That
            /// case is rejected with the same exception as a type outside the list, which ends the
            /// Deserialize call.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsMsgType(type))
                    throw new System.Runtime.Serialization.SerializationException("Type " + typeName + " is not allowed in a message.");
                return type;
            }

            /// <summary>
            /// Recurses through wrappers: an array is judged by its element type, and a generic
            /// type passes only if it is List&lt;T&gt; with an allowed T. So List&lt;int[]&gt;
            /// passes (List, then int[], then int), while a Dictionary of allowed types fails at
            /// the generic check.
            /// </summary>
            private static bool IsMsgType(Type type)
            {
                if (type.IsArray)
                    return IsMsgType(type.GetElementType());
                if (type.IsGenericType)
                    return type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) && IsMsgType(type.GetGenericArguments()[0]);
                return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(System.Data.DataTable) || type == typeof(Version) || type.Assembly.GetName().Name == "IRFSContracts";
            }
        }

        /// <summary>
        /// Shared setting that picks the signing service in PackSignMsg; left at eNOTDEFINED it
        /// falls through to CryptoService.SignData. Extraction verifies with CryptoService whatever
        /// this holds and does not read it.
        /// </summary>
        public static TokenCommon.TokenMediaType tMediaType = TokenCommon.TokenMediaType.eNOTDEFINED;

        /// <summary>
        /// Serialises, compresses and encrypts the specified object into byte[]
        /// </summary>
        /// <param name="objData"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static byte[] PackMsg(object objData, byte[] Key)
        {
            try
            {
                if (objData == null)
                {
                    return null;
                }
                else
                {
                    return objEncryptAndCompress(objData, Key);
                }
            }
            catch (Exception e)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("Secure.PackMsg :" + e.Message);
                else
                    Trace.WriteLine("Secure.PackMsg : " + e.Message);

                return null;
            }
        }

        /// <summary>
        /// Decrypts, decompresses and deserialises the specified rawData
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static object ExtractMsg(byte[] rawData, byte[] Key)
        {
            try
            {
                if (rawData == null)
                {
                    return null;
                }
                else
                {
                    return objDecryptAndDecompress(rawData, Key);
                }
            }
            catch (Exception e)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("Secure.ExtractMsg: " + e.Message);
                else
                    Trace.WriteLine("Secure.ExtractMsg: " + e.Message);

                return null;
            }
        }
        /// <summary>
        /// Packs the specified object into byte[], signs it with the service for the current media type, then compresses and encrypts the signed data
        /// </summary>
        /// <param name="objData"></param>
        /// <param name="Key"></param>
        /// <param name="strError"></param>
        /// <returns></returns>
        public static byte[] PackSignMsg(object objData, byte[] Key, out string strError)
        {
            // Cleared first so callers see an empty string on success; the NDU and PFX services
            // may overwrite it through their out parameter.
            strError = String.Empty; 

            try
            {
                if (objData == null)
                {
                    strError = "NULL Data";
                    return null;
                }

                byte[] rawData = null;
                // The object is serialised without compression here because these exact bytes are
                // what gets signed; compression and encryption are applied later to the signed
                // result.
                BinaryFormatter bf = new BinaryFormatter();
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    bf.Serialize(ms, objData);
                    ms.Position = 0; 
                    rawData = ms.ToArray();
                    ms.Close();
                } 

                if (rawData == null)
                    return null;

                byte[] rawSignPack = null;

                // Example: with tMediaType set to ePFX, the bytes go to CryptoServicePFX and any
                // error text it returns lands in strError. With eNOTDEFINED or any unlisted value,
                // CryptoService.SignData is used, which gives no error text.
                if (tMediaType == TokenCommon.TokenMediaType.eNDU)
                {                   
                    rawSignPack = CryptoServiceNDU.SignData(rawData, out strError);
                }
                else if (tMediaType == TokenCommon.TokenMediaType.ePFX)
                {                   
                    rawSignPack = CryptoServicePFX.SignData(rawData, out strError); 
                }
                else
                {
                    rawSignPack = CryptoService.SignData(rawData);
                }

            
                // rawSignPack is a byte[], so objEncryptAndCompress writes it as a serialised byte
                // array; DecryptSignedPack relies on exactly that layout when reading it back.
                return Secure.CSecure.objEncryptAndCompress(rawSignPack, Key);
            }
            catch (Exception e)
            {
                // strError carries the prefix while the event gets only the bare exception
                // message, and there is no Trace fallback here.
                strError = "Secure.PackMsg : " + e.Message;
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError(e.Message);
                return null;
            }
        }

         
        /// <summary>
        /// Unlike the overload with strError, this one has no try block: exceptions from SignVerify
        /// or Deserialize reach the caller, while failures during decryption are still caught
        /// inside DecryptSignedPack. A null rawData goes into DecryptSignedPack, whose catch
        /// reports it and returns null.
        /// </summary>
        public static object ExtractSignMsg(byte[] rawData, out byte[] rawSign, out byte[] rawExtractMessage, byte[] Key)
        {
            rawSign = null;
            rawExtractMessage = null;
            string strError = null;

            object result;

            // Yields the inner signed bytes without creating any object from the stream, so
            // verification runs before BinaryFormatter sees the payload.
            byte[] rawSignPack = DecryptSignedPack(rawData, Key); 

            if(rawSignPack==null)
            {
                return null;
            }

            // On success SignVerify fills rawExtractMessage with the signed content, which is the
            // plain serialised object that PackSignMsg produced.
            if (CryptoService.SignVerify(rawSignPack, ref rawExtractMessage, out strError))
            {         
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(rawExtractMessage))
                {
                    ms.Position = 0;                    
                    BinaryFormatter bf = new BinaryFormatter();
                    object obj = bf.Deserialize(ms);
                    ms.Close();

                    // rawSign receives the whole verified signed pack, not a detached signature,
                    // and is set only on success; on every failure path it stays null.
                    rawSign = rawSignPack;
                    result = obj;
                }
            }
            else
            {
                if(CSecure.evtProcessError!=null)
                    CSecure.evtProcessError("Secure.ExtractSignMsg : " + strError);

               return null;
            }

            return result;
        }

        /// <summary>
        /// Same flow as the overload above, but every exception is caught, prefixed into strError
        /// and raised on evtProcessError. Null input returns null with strError empty. A pack that
        /// fails to decrypt or parse also leaves strError empty, since DecryptSignedPack reports
        /// only through the event or Trace.
        /// </summary>
        public static object ExtractSignMsg(byte[] rawData, out byte[] rawSign, out byte[] rawExtractMessage, byte[] Key, out string strError)
        {
            rawSign = null; rawExtractMessage = null; strError = String.Empty; 
            string strVerifyError = null;

            try
            {
                if (rawData == null)
                {
                    return null;
                }

                byte[] rawSignPack = DecryptSignedPack(rawData, Key);

                if (rawSignPack == null)
                {
                    return null;
                }

                if (CryptoService.SignVerify(rawSignPack, ref rawExtractMessage, out strVerifyError))
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(rawExtractMessage))
                    {
                        ms.Position = 0;
                        BinaryFormatter bf = new BinaryFormatter();
                        object obj = bf.Deserialize(ms);
                        ms.Close();

                        rawSign = rawSignPack;
                        return obj; 
                    }
                }
                else
                {
                    // Verification failures carry the ExtractSignMsg prefix and exceptions carry
                    // the ExtractMsg prefix, so the text in strError shows which stage failed.
                    strError = "Secure.ExtractSignMsg : " + strVerifyError;

                    if (CSecure.evtProcessError != null)
                        CSecure.evtProcessError(strError);

                    return null;
                }
            }
            catch (Exception e)
            {
                strError = "Secure.ExtractMsg : " + e.Message;

                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError(strError);

                return null;
            }
        }

		/// <summary>
		/// Byte-by-byte equality: null on either side or different lengths give false, and the loop
		/// stops at the first differing byte. For example, {1,2,3} against {1,2,4} returns false at
		/// index 2, and two empty arrays return true.
		/// </summary>
		public static bool CompareHash(byte[] rawHash1, byte[] rawHash2)
		{
			if(rawHash1==null || rawHash2==null)
			{
				return false;
			}

			if(rawHash1.Length != rawHash2.Length)
			{
				return false;
			}

			for(int i=0; i<rawHash1.Length; i++)
			{
				if(rawHash1[i]!=rawHash2[i])
				{
					return false;
				}
			}

			return true;
		}

        /// <summary>
        /// Takes the caller's formatter, so its settings apply to the serialisation. The GZipStream
        /// is opened with leaveOpen true so the MemoryStream stays usable after gz.Close writes the
        /// last compressed block and trailer.
        /// </summary>
        public static byte[] Compress(BinaryFormatter bf, Object obj)
        {
            if (obj == null)
            {
                return null;
            }

            try
            {
                // serialize the object...
                byte[] rawFile = null;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // serialize the object...
                    using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        // Serialisation streams straight into the compressor, so no uncompressed
                        // copy of the object is held in memory.
                        bf.Serialize(gz, obj);
                        gz.Close(); // flush the GZipStream
                        // this is necessary because the compressed output may be buffered
                        ms.Seek(0, SeekOrigin.Begin);

                        // get the compressed content...
                        rawFile = ms.ToArray();
                        ms.Close();

                    }
                }

                // Null on a null obj or on any failure. The output is GZip, which Decompress can
                // read but DeserializeObj cannot.
                return rawFile;
            }
            catch (Exception e)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("Secure.Compress : " + e.Message);
                else
                    Trace.WriteLine("Secure.Compress : " + e.Message);

                return null;

            }
        }

        /// <summary>
        /// Reverse of Compress using the caller's formatter, so that formatter decides which types
        /// may be created. Null data makes the MemoryStream constructor throw, which is caught and
        /// returns null.
        /// </summary>
        public static object Decompress(BinaryFormatter bf, byte[] data)
        {
            try
            {
                object obj = null;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
                {
                    // now decompress the data...
                    ms.Seek(0, SeekOrigin.Begin);
                    using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress, true))
                    {
                        obj = bf.Deserialize(gz);
                        gz.Close();
                    }
                    ms.Close();
                }

                return obj;
            }
            catch (Exception e)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("Secure.Decompress: " + e.Message);
                else
                    Trace.WriteLine("Secure.Decompress : " + e.Message);

                return null;
            }
        }

        /// <summary>
        /// Uses Deflate instead of GZip, producing raw compressed data without the GZip header and
        /// trailer, so its output only round-trips through DeserializeObj. Failures go only to
        /// Trace, never to evtProcessError.
        /// </summary>
        public static byte[] SerializeObj(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return null;
                }

                byte[] rawData = null;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Serialize(ds, obj);
                        ds.Close();
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    rawData = ms.ToArray();
                    ms.Close();
                }

                return rawData;
            }
            catch (Exception e)
            {
                Trace.WriteLine(": Secure.SerializeObj : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must support Length. Reading starts
        /// at the current position, and the buffer is returned as allocated.
        /// </summary>
        private static byte[] BytesFromStream(Stream stream)
        {
            byte[] returnBuffer = new byte[stream.Length];
            stream.Read(returnBuffer, 0, returnBuffer.Length);
            return returnBuffer;
        }

        /// <summary>
        /// Decodes SerializeObj output: Deflate decompression, then BinaryFormatter with default
        /// settings. Null input or any failure gives null, reported only to Trace.
        /// </summary>
        public static object DeserializeObj(byte[] data)
        {
            try
            {
                if (data == null)
                {
                    return null;
                }

                object obj;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
                {
                    // now decompress the data...
                    ms.Seek(0, SeekOrigin.Begin);
                    using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        obj = bf.Deserialize(ds);
                        ds.Close();
                    }
                    ms.Close();
                }

                return obj;
            }
            catch (Exception e)
            {
                Trace.WriteLine(": Secure.DeserializeObj : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Same pipeline as objEncryptAndCompress, but for bytes already in hand: GZip first, then
        /// encryption, since ciphertext does not compress. A null rawInput throws inside the try
        /// and returns null.
        /// </summary>
        public static byte[] EncryptAndCompress(byte[] rawInput, byte[] Key)
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                

                //gzip stream writer
                using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
                {
                    stream.Write(rawInput, 0, rawInput.Length);
                    //close gzip stream
                    stream.Close();
                }

                // ToArray is taken after the GZipStream is closed, so the buffer includes the
                // final block and trailer.
                byte[] rawCompress = ms.ToArray();
                //contenct encryption instance
                ContentEncryptionAlg encAlg = algFactory.getEncryptionAlg(CSecure.EncAlgorithm, null, Key);
                int outLength = 0;
                //encrypt compressed data
                encAlg.encrypt(rawCompress, 0, rawCompress.Length, out outLength);

                return rawCompress;
            }
            catch (Exception x)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("EncryptAndCompress: " + x.Message);
                else
                    Trace.WriteLine(x.Message);

                return null;
            }
        }

        /// <summary>
        /// Serialises, compresses and encrypts input objects.
        /// </summary>
        /// <param name="objInput"></param>
        /// <returns></returns>
        public static byte[] objEncryptAndCompress(Object objInput, byte[] Key)
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                //gzip stream writer
                using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    //binary serialise
                    formatter.Serialize(stream, objInput);
                    //close gzip stream
                    stream.Close();
                }

                byte[] rawCompress = ms.ToArray();
                //contenct encryption instance
                ContentEncryptionAlg encAlg = algFactory.getEncryptionAlg(CSecure.EncAlgorithm, null, Key);
                int outLength = 0;
                //encrypt compressed data
                encAlg.encrypt(rawCompress, 0, rawCompress.Length, out outLength);

                return rawCompress;
            }
            catch (Exception x)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("objEncryptAndCompress: " + x.Message);
                else
                    Trace.WriteLine(x.Message);
                return null;
            }
        }

        /// <summary>
        /// Decrypts, decompresses & deserialises input objects.
        /// </summary>
        /// <param name="rawInput"></param>
        /// <returns></returns>
        public static object objDecryptAndDecompress(byte[] rawInput, byte[] Key)
        {
            try
            {
                object objResult = null;
                // Decryption runs on a copy, so whatever decrypt does to its buffer, the caller's
                // rawInput is left unchanged. A null rawInput throws here and returns null.
                byte[] rawCompress = new byte[rawInput.Length];
                rawInput.CopyTo(rawCompress, 0);
                //contenct encryption instance
                ContentEncryptionAlg encAlg = algFactory.getEncryptionAlg(CSecure.EncAlgorithm, null, Key);
                int outLength = 0;
                //decrypt compressed data
                encAlg.decrypt(rawCompress, 0, rawCompress.Length, out outLength);

                //gzip stream reader
                using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(rawCompress), System.IO.Compression.CompressionMode.Decompress, false))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    //binary deserialise, only the types a message carries
                    formatter.Binder = new MsgBinder();
                    // A type refused by MsgBinder throws out of Deserialize, so the whole message
                    // returns null rather than a partial object.
                    objResult = formatter.Deserialize(stream);
                    //close gzip stream
                    stream.Close();
                }
                return objResult;
            }
            catch (Exception x)
            {
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("objDecryptAndDecompress: " + x.Message);
                else
                    Trace.WriteLine("objDecryptAndDecompress: " + x.Message);

                return null;
            }
        }
       
        /// <summary>
        /// Decrypts and decompresses a signed pack written by PackSignMsg and reads the serialised byte[] it holds
        /// without resolving any types, so that nothing is deserialised before the signature has been verified.
        /// </summary>
        private static byte[] DecryptSignedPack(byte[] rawInput, byte[] Key)
        {
            try
            {
                // Same decryption and decompression as objDecryptAndDecompress, but the result is
                // read with a BinaryReader instead of a formatter.
                byte[] rawCompress = new byte[rawInput.Length];
                rawInput.CopyTo(rawCompress, 0);
                ContentEncryptionAlg encAlg = algFactory.getEncryptionAlg(CSecure.EncAlgorithm, null, Key);
                int outLength = 0;
                encAlg.decrypt(rawCompress, 0, rawCompress.Length, out outLength);

                using (GZipStream stream = new GZipStream(new MemoryStream(rawCompress), CompressionMode.Decompress, false))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // binary format of a byte[]: stream header, ArraySinglePrimitive record, MessageEnd
                    if (reader.ReadByte() != 0)
                        return null;
                    // The remaining 16 bytes of the stream header are skipped without checks.
                    reader.ReadBytes(16);
                    if (reader.ReadByte() != 15)
                        return null;
                    // Object id of the array record, which is not needed.
                    reader.ReadInt32();
                    // Declared element count; a negative value is rejected before ReadBytes is
                    // called.
                    int length = reader.ReadInt32();
                    if (reader.ReadByte() != 2 || length < 0)
                        return null;
                    // ReadBytes returns fewer bytes when the stream ends early, and the length
                    // check below turns that into null. Example: a 5-byte payload decompresses to
                    // 33 bytes: 1 + 16 for the header, 1 + 4 + 4 + 1 for the record, 5 of data and
                    // 1 end marker.
                    byte[] result = reader.ReadBytes(length);
                    // A missing end marker throws EndOfStreamException, which is caught, and any
                    // other byte after the data returns null.
                    if (result.Length != length || reader.ReadByte() != 11)
                        return null;
                    return result;
                }
            }
            catch (Exception x)
            {
                // Reports under the objDecryptAndDecompress label, so event messages from both
                // methods look alike.
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError("objDecryptAndDecompress: " + x.Message);
                else
                    Trace.WriteLine("objDecryptAndDecompress: " + x.Message);

                return null;
            }
        }

        /// <summary>
        /// Same flow as the strError overload of ExtractSignMsg, but verifies with
        /// SignVerifyWithSignerCert, passing null as its second argument. It also returns the
        /// signer's certificate through certSigner.
        /// </summary>
        public static object ExtractSignMsgWithSignerCert(byte[] rawData, out byte[] rawSign, out byte[] rawExtractMessage, byte[] Key,
                                                          out BridaVia.Certificate certSigner, out string strError)
        {
            certSigner = null;
            rawSign = null;
            rawExtractMessage = null;
            strError = String.Empty;

            try
            {
                if (rawData == null)
                {
                    return null;
                }

                byte[] rawSignPack = DecryptSignedPack(rawData, Key);
                if (rawSignPack == null)
                {
                    return null;
                }

                // strError goes straight to the verifier and is prefixed afterwards on failure, so
                // its final text joins the prefix with whatever the verifier wrote.
                if (CryptoService.SignVerifyWithSignerCert(rawSignPack, null, ref rawExtractMessage, out certSigner, out strError))
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(rawExtractMessage))
                    {
                        ms.Position = 0;
                        BinaryFormatter bf = new BinaryFormatter();
                        object obj = bf.Deserialize(ms);
                        ms.Close();

                        rawSign = rawSignPack;
                        return obj; 
                    }
                }
                else
                {
                    strError = "Secure.ExtractSignMsg : " + strError;
                    if (CSecure.evtProcessError != null)
                        CSecure.evtProcessError(strError);
                    return null;
                }
            }
            catch (Exception e)
            {
                strError = "Secure.ExtractMsg : " + e.Message;
                if (CSecure.evtProcessError != null)
                    CSecure.evtProcessError(strError);
                return null;
            }
        }        
	}
}
