/*
 * Shared static state, read when selecting INF files for BIOS packages.
 */
namespace ObdaRel
{
    public static class Globals
    {
        public static bool isBIOSDup = false;
        public static string biosGUID = string.Empty;
    }
}
