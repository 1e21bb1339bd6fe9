// Stand-in for the host program's API (namespace Aurora.Api): only what AuroraLight calls.
using System;

namespace Aurora.Api
{
    public enum CommunicationType
    {
        Serial,
    }

    public enum DeviceType
    {
        Light,
    }

    /// <summary>
    /// Writes one line per message (level, name, method, message) to standard error.
    /// </summary>
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void D(string message, string method = "") => Write("D", message, method);
        public void W(string message, string method = "") => Write("W", message, method);
        public void E(string message, string method = "") => Write("E", message, method);

        private void Write(string level, string message, string method)
        {
            Console.Error.WriteLine($"[{level}] {_name} {method}: {message}");
        }
    }
}
