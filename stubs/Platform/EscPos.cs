// Stand-in for ESCPOS_NET's EPSON emitter: the two commands the app calls, as real ESC/POS bytes.
using System.Text;

namespace ESCPOS_NET.Emitters
{
    public class EPSON
    {
        /// <summary>The line's text followed by LF.</summary>
        public byte[] PrintLine(string line) => Encoding.UTF8.GetBytes((line ?? "") + "\n");

        /// <summary>ESC a 0: left alignment.</summary>
        public byte[] LeftAlign() => new byte[] { 0x1B, 0x61, 0x00 };
    }
}

namespace ESCPOS_NET
{
    /// <summary>The namespace the app imports with ESCPOS_NET's printers.</summary>
    internal static class Namespace { }
}
