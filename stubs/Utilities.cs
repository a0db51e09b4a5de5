// Stand-in for the outside libraries Valmebex.Utilities and DalleRex.Utilities: a small working
// replacement holding only the members WmrLogger's sources call.
using System;
using System.Reflection;
using System.Resources;

namespace Valmebex.Utilities
{
    /// <summary>A resource manager for the assembly's embedded string tables.</summary>
    public class ResourceManagerEx : ResourceManager
    {
        public ResourceManagerEx(string a_strBaseName, Assembly a_objAssembly) : base(a_strBaseName, a_objAssembly) { }
    }
}

namespace DalleRex.Utilities
{
    public static class BitConverterEx
    {
        /// <summary>
        /// Reads a_intBitCount bits (at most 32) starting at bit a_intStartBit of the byte at
        /// a_intByteOffset, bits counted from the least significant of each byte and bytes in
        /// little-endian order; a_blnSigned extends the top bit as a sign.
        /// </summary>
        public static int GetBitField(byte[] a_arData, int a_intStartBit, int a_intBitCount, bool a_blnSigned, int a_intByteOffset)
        {
            ulong ulnBits = 0;
            for (int i = 0; i < 8 && a_intByteOffset + i < a_arData.Length; i++)
            {
                ulnBits |= (ulong)a_arData[a_intByteOffset + i] << (8 * i);
            }
            ulong ulnValue = (ulnBits >> a_intStartBit) & ((1UL << a_intBitCount) - 1);
            if (a_blnSigned && (ulnValue & (1UL << (a_intBitCount - 1))) != 0)
            {
                return (int)((long)ulnValue - (1L << a_intBitCount));
            }
            return (int)ulnValue;
        }
    }
}
