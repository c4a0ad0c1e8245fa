/*
 * Holds a fixed build timestamp string as a compile-time constant.
 */
namespace SolreNia
{
    public class IxdalinBuildInfo
    {
        public const string BUILDDATEANDTIME = "Fri 04/27/2018 - 10:36:28.43";
    }
}
