/*
 * Declares a fixed 48-byte struct with explicit field offsets for exchange with native code, and a
 * delegate through which the calling application receives error text.
 */
using System;
using System.Runtime.InteropServices;

namespace ElveRel.Token318
{
    [StructLayout(LayoutKind.Explicit, Size = (4 * 3 + 4 * 9))]//48
    public struct NKIinfo
    {
        [FieldOffset(0 * 3 + 0 * 1)]
        public byte nkiclass;

        /// <summary>
        /// The 8-byte uid sits at offset 1, right after the one-byte nkiclass, so it is
        /// deliberately unaligned.
        /// </summary>
        [FieldOffset(1 + 0 * 1)]
        public Int64 uid;

        [FieldOffset(1 + 1 * 8)]
        public byte OIDcipher;
        [FieldOffset(1 + 1 * 8 + 1 * 1 * 1)]
        public byte OIDhash;
        [FieldOffset(1 + 1 * 8 + 1 * 1 * 2)]
        public byte OIDsign;
        [FieldOffset(1 + 1 * 8 + 1 * 1 * 3)]
        public byte OIDrng;

        /// <summary>
        /// uid covers offsets 1 to 8 and the four one-byte fields cover 9 to 12, so state starts at
        /// 13.
        /// </summary>
        [FieldOffset(13 + 0 * 2)]
        public UInt16 state;
        [FieldOffset(15)]
        public byte modes;
        [FieldOffset(16)]
        public Int32 skeysize;

        [FieldOffset(16 + 1 * 4)]
        public Int32 syncsize;
        [FieldOffset(20 + 1 * 4)]
        public Int32 privkeysize;
        [FieldOffset(24 + 1 * 4)]
        public Int32 pubkeysize;
        [FieldOffset(28 + 1 * 4)]
        public Int32 macsize;
        [FieldOffset(32 + 1 * 4)]
        public Int32 hashivsize;
        [FieldOffset(36 + 1 * 4)]
        public Int32 hashsize;
        /// <summary>
        /// dssize covers offsets 44 to 47, ending exactly at the declared Size of 48; a new field
        /// would need Size raised.
        /// </summary>
        [FieldOffset(40 + 1 * 4)]
        public Int32 dssize;
    }

    /// <summary>
    /// Delegate to process error by the calling application
    /// </summary>
    public delegate void ProcessErrorDelegate(string strError);
}
