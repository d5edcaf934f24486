// Stand-in for the outside BridaVia library: namespace ArCryptolib (GOST 28147 with the CFB mode and the MAC
// that the key containers use), on BouncyCastle's Gost28147Engine.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace ArCryptolib
{
    /// <summary>GOST 28147 block operations: 32-round encryption through BouncyCastle, 16-round MAC step.</summary>
    internal class GostCore
    {
        private readonly Gost28147Engine enc = new Gost28147Engine();
        private readonly Gost28147Engine dec = new Gost28147Engine();
        private readonly byte[] sbox;
        private readonly uint[] key = new uint[8];

        public GostCore(byte[] sbox128, byte[] key32)
        {
            if (key32 == null || key32.Length != 32) throw new BridaVia.DsInvalidParamException();
            sbox = sbox128;
            enc.Init(true, new ParametersWithSBox(new KeyParameter(key32), sbox128));
            dec.Init(false, new ParametersWithSBox(new KeyParameter(key32), sbox128));
            for (int i = 0; i < 8; i++) key[i] = BitConverter.ToUInt32(key32, i * 4);
        }

        public void Encrypt(byte[] block, int off) { enc.ProcessBlock(block, off, block, off); }

        public void Decrypt(byte[] block, int off) { dec.ProcessBlock(block, off, block, off); }

        private uint Step(uint n, uint k)
        {
            uint cm = n + k, om = 0;
            for (int i = 0; i < 8; i++) om |= (uint)sbox[i * 16 + ((cm >> (4 * i)) & 0xF)] << (4 * i);
            return om << 11 | om >> 21;
        }

        /// <summary>The MAC step: 16 rounds over the 8-byte register.</summary>
        public void MacStep(byte[] reg)
        {
            uint n1 = BitConverter.ToUInt32(reg, 0), n2 = BitConverter.ToUInt32(reg, 4);
            for (int r = 0; r < 2; r++)
                for (int j = 0; j < 8; j++)
                {
                    uint t = n1;
                    n1 = n2 ^ Step(n1, key[j]);
                    n2 = t;
                }
            Array.Copy(BitConverter.GetBytes(n1), 0, reg, 0, 4);
            Array.Copy(BitConverter.GetBytes(n2), 0, reg, 4, 4);
        }

        /// <summary>MAC of data (zero-padded to whole blocks) starting from the register iv.</summary>
        public byte[] Mac(byte[] iv, byte[] data)
        {
            byte[] reg = (byte[])iv.Clone();
            MacUpdate(reg, data, 0, data.Length);
            return reg;
        }

        public void MacUpdate(byte[] reg, byte[] data, int off, int len)
        {
            for (int i = 0; i < len; i += 8)
            {
                for (int j = 0; j < 8 && i + j < len; j++) reg[j] ^= data[off + i + j];
                MacStep(reg);
            }
        }
    }

    /// <summary>GOST 28147 in the modes of the key containers: M3 (gamma with feedback, CFB) and the MAC, over one sync register.</summary>
    public class Gost28147
    {
        private GostCore core;
        private byte[] sync = new byte[8];
        private byte[] gamma = new byte[8];
        private int pos;
        private readonly bool flag;

        /// <param name="sbox">packed 64-byte DKE (or an unpacked 128-byte S-box)</param>
        public Gost28147(byte[] sbox, byte[] key, bool flag)
        {
            core = new GostCore(BridaVia.Dstu.SBox(sbox), key);
            this.flag = flag;
        }

        public static byte[] getVector(string hex)
        {
            byte[] r = new byte[hex.Length / 2];
            for (int i = 0; i < r.Length; i++) r[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return r;
        }

        public void SetSync(byte[] iv)
        {
            sync = new byte[8];
            Array.Copy(iv, sync, Math.Min(8, iv.Length));
            pos = 0;
        }

        public void ClearSync()
        {
            sync = new byte[8];
            pos = 0;
        }

        public void MAC(byte[] data, int offset, int length)
        {
            core.MacUpdate(sync, data, offset, length);
        }

        public void GetMAC8(byte[] buffer, int offset)
        {
            Array.Copy(sync, 0, buffer, offset, 8);
        }

        public bool CheckMAC8(byte[] buffer, int offset)
        {
            int diff = 0;
            for (int i = 0; i < 8; i++) diff |= sync[i] ^ buffer[offset + i];
            return diff == 0;
        }

        public void Cleanup()
        {
            Array.Clear(sync, 0, 8);
            Array.Clear(gamma, 0, 8);
            core = null;
        }

        public void M3Enc(byte[] data, int offset, int length) { Cfb(data, offset, length, true); }

        public void M3Dec(byte[] data, int offset, int length) { Cfb(data, offset, length, false); }

        private void Cfb(byte[] data, int offset, int length, bool encrypt)
        {
            if (core == null) throw new BridaVia.DsInvalidOperationException("cleaned up");
            for (int i = offset; i < offset + length; i++)
            {
                if (pos == 0)
                {
                    Array.Copy(sync, gamma, 8);
                    core.Encrypt(gamma, 0);
                }
                byte c = encrypt ? (byte)(data[i] ^ gamma[pos]) : data[i];
                if (!encrypt) data[i] ^= gamma[pos];
                else data[i] = c;
                sync[pos] = c;
                pos = (pos + 1) & 7;
            }
        }
    }
}
