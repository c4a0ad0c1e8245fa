/*
 * Carries a command string together with camera and server identifiers.
 */
using VideoOS.Platform;

namespace FenmeFen
{
    public class RCPPMessageData
    {
        public string command { get; set; }
        public FQID CameraFQID { get; set; }
        public FQID ServerFQID { get; set; }
    }
}
