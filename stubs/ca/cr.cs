// Plain stand-in for the obfuscator's string class `ca.cr`, which hid MessageForm's own strings.
// It decodes nothing and holds none of those strings: each method answers with its own name.
namespace ca
{
    internal static class cr
    {
        public static string bW() => nameof(bW);
        public static string bw() => nameof(bw);
        public static string bX() => nameof(bX);
        public static string bx() => nameof(bx);
        public static string bY() => nameof(bY);
        public static string by() => nameof(by);
        public static string bZ() => nameof(bZ);
    }
}
