/*
 * Reads a PE image's DllCharacteristics flags straight from the file bytes: it follows the DOS
 * header's pointer to the NT headers, then reads the 16-bit field at a fixed offset from there.
 */
using System;
using System.IO;

namespace Library
{
    
    // [IMAGE_DLLCHARACTERISTICS]
    // https://msdn.microsoft.com/library/windows/desktop/ms680339.aspx
    
    internal class PeDllCharacteristics
    {
        /// <summary>
        /// As a Flags enum, one read value can hold several of these bits at once, and the cast
        /// keeps any bits that no member names.
        /// </summary>
        [Flags]
        internal enum IMAGE_DLLCHARACTERISTICS : ushort
        {
            HIGH_ENTROPY_VA       = 0x0020,
            DYNAMIC_BASE          = 0x0040,
            FORCE_INTEGRITY       = 0x0080,
            NX_COMPAT             = 0x0100,
            NO_ISOLATION          = 0x0200,
            NO_SEH                = 0x0400,
            NO_BIND               = 0x0800,
            APPCONTAINER          = 0x1000,
            WDM_DRIVER            = 0x2000,
            GUARD_CF              = 0x4000, // Control Flow Guard
            TERMINAL_SERVER_AWARE = 0x8000,
        }

        private const long Seek0 = 0x3C; // offsetof(IMAGE_DOS_HEADER, e_lfanew)
        /// <summary>
        /// 0x5E is 4 signature bytes plus 20 file-header bytes plus 70 bytes into the optional
        /// header, which is the same offset for PE32 and PE32+.
        /// </summary>
        private const long Seek1 = 0x5E; // offsetof(IMAGE_NT_HEADERS, OptionalHeader.DllCharacteristics)

        internal static IMAGE_DLLCHARACTERISTICS Read(string file)
        {
            using (FileStream f = new FileStream(file, FileMode.Open, FileAccess.Read))
            using (BinaryReader r = new BinaryReader(f))
            {
                f.Seek(Seek0, SeekOrigin.Begin);
                var o = r.ReadUInt32();
                // Example: if e_lfanew is 0x80, the flags are read at 0x80 + 0x5E = 0xDE.
                f.Seek(o + Seek1, SeekOrigin.Begin);
                return (IMAGE_DLLCHARACTERISTICS)r.ReadUInt16();
            }
        }
    }
}
