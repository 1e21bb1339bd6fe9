// Stand-in for the host program's API (namespace Aurora.Api.Devices): configs, codes and devices.
using System.IO.Ports;

namespace Aurora.Api.Devices
{
    public interface IConnConfig
    {
    }

    public class SerialConnConfig : IConnConfig
    {
        public int PortNum { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int DataBits { get; set; }
        /// <summary>
        /// Milliseconds to wait for an answer; a config that sets none waits the default.
        /// </summary>
        public int ReadTimeout { get; set; } = 1000;
    }

    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    public enum PortErrorCode
    {
        NONE_ERROR = 0,
        OPEN_FAILED = -1,
    }

    public enum ErrorCode
    {
        SUCCESS = 0,
        ERROR = -1000,
        ERR_PORT_IS_NOT_OPENED = -17000,
    }

    /// <summary>
    /// The int codes that devices and serial connections return.
    /// </summary>
    public abstract class ErrCodes
    {
        public const int ERR_OK = 0;
        public const int ERR_DEV_UNKNOWN = -1;
        public const int ERR_DEV_COMMUNICATION = -2;
        public const int ERR_ARGUMENT = -3;
    }

    /// <summary>
    /// A device the host starts with Activate and stops with Deactivate.
    /// </summary>
    public abstract class Device : ErrCodes
    {
        public string DeviceId { get; protected set; }
        public CommunicationType CommType { get; protected set; }
        public DeviceType Type { get; protected set; }
        public bool IsSimul { get; set; }
        public bool IsActivated { get; private set; }

        public int Activate(IDeviceConfig config)
        {
            int ret = DoActivate(config);
            if (ret == ERR_OK) IsActivated = true;
            return ret;
        }

        public int Deactivate()
        {
            int ret = DoDeactivate();
            IsActivated = false;
            return ret;
        }

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();
    }

    /// <summary>
    /// A device on one serial port, handed to the SerialConn it holds.
    /// </summary>
    public abstract class SerialPortDevice : Device
    {
        private readonly SerialConn _conn;
        protected readonly object LockThis = new object();

        protected SerialPortDevice(string deviceId, bool isSimul)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            CommType = CommunicationType.Serial;
            _conn = new SerialConn(deviceId, isSimul);
        }

        protected Logger Log => _conn.Log;
        protected int Open(SerialConnConfig config) => _conn.Open(config);
        protected int Close() => _conn.Close();
        protected bool IsPortOpen() => _conn.IsPortOpen();
        protected bool Write(byte[] data) => _conn.Write(data);
        protected int Read(byte[] buffer) => _conn.Read(buffer);
    }
}
