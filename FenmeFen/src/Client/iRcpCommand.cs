/*
 * Declares a named command contract whose implementers build a command string from an optional
 * argument.
 */
namespace FenmeFen.Client
{
    internal interface iRcpCommand
    {
        string Name { get; }
        string getCmd(string cmd = "");
    }
}
