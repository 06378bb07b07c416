/*
 * Holds two mutable process-wide static fields that any code may read or overwrite.
 */
namespace ObdaRel
{
    // global variables
    public static class Globals
    {
        public static bool isBIOSDup = false;
        public static string biosGUID = string.Empty;
    }
}
