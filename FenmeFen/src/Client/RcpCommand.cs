using System.Collections.Generic;

namespace FenmeFen.Client
{
    /// <summary>
    /// The tracking commands posted to a camera, by name.
    /// </summary>
    internal class RcpCommand
    {
        private class NamedCommand : iRcpCommand
        {
            public NamedCommand(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>
            /// The name, then a space and the argument when there is one, for example "OBJECT 0x1A".
            /// </summary>
            public string getCmd(string cmd = "")
            {
                return string.IsNullOrEmpty(cmd) ? Name : Name + " " + cmd;
            }
        }

        private readonly Dictionary<string, iRcpCommand> _commands = new Dictionary<string, iRcpCommand>();

        public RcpCommand()
        {
            foreach (string name in new[] { "OFF", "AUTO", "CLICK", "OBJECT" })
                _commands[name] = new NamedCommand(name);
        }

        public iRcpCommand GetRcpCommand(string name)
        {
            return _commands[name];
        }
    }
}
