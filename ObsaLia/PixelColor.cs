/*
 * Holds one 32-bit pixel whose four bytes overlay ColorBGRA, so on little-endian machines Blue is
 * that value's lowest byte and Alpha its highest.
 */
using System.Runtime.InteropServices;
namespace ObsaLia
{
    #region Ink Operations

    [StructLayout(LayoutKind.Explicit)]
    public struct PixelColor
    {
        [FieldOffset(0)]
        public uint ColorBGRA;

        [FieldOffset(0)]
        public byte Blue;

        [FieldOffset(1)]
        public byte Green;

        [FieldOffset(2)]
        public byte Red;

        [FieldOffset(3)]
        public byte Alpha;
    }
    #endregion
}
