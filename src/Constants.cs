/*
 * Shared string constants whose values match member and attribute names of the package definition
 * types.
 */
namespace ObdaRel
{
    public static class Constants
    {
        public const string DRIVER = "DRVR";
        public const string APP = "APP";
        public const string INF = ".inf";
        /// <summary>
        /// BASEINF, EXTINF and COMPINF spell the three Enum_INFTypes member names.
        /// </summary>
        public const string BASEINF = "base";
        public const string EXTINF = "extension";
        public const string COMPINF = "component";
        public const string APPXMAIN = "appx";
        public const string APPXLICENSE = "license";
        public const string APPXDEPENDENCY = "dependency";
        public const string APPXNAME = "Id";
    }
}
