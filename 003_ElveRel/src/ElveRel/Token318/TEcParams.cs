/*
 * Packed struct of five 32-bit integers followed by fixed-length byte arrays stored inline; with
 * Pack = 1 its size is 20 + 4 × 64 + 32 + 64 = 372 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace ElveRel.Token318
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    public struct TEcParams
    {
        public Int32 m;
        public Int32 k;
        public Int32 j;
        public Int32 l;
        public Int32 EcA;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 8)]
        public byte[] EcB;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 8)]
        public byte[] EcN;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 8)]
        public byte[] EcPx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 8)]
        public byte[] EcPy;

        /// <summary>
        /// hashIV is 32 bytes, half the length of the other arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 8)]
        public byte[] hashIV;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 8)]
        public byte[] hashUZ;

    }
}
