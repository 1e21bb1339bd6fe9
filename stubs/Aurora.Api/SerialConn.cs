// Stand-in for the host program's API (namespace Aurora.Api.Devices): a real serial connection
// over System.IO.Ports.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Aurora.Api.Devices
{
    /// <summary>
    /// One serial port. With AURORA_COM_DIR set, port n is the file COMn in that folder.
    /// </summary>
    public class SerialConn : ErrCodes
    {
        /// <summary>
        /// An answer ends when no byte follows for this many milliseconds.
        /// </summary>
        private const int QUIET_GAP = 50;

        private readonly bool _isSimul;
        private SerialPort _port;
        private int _readTimeout;

        public Logger Log { get; }

        public SerialConn(string deviceId, bool isSimul, Logger log = null)
        {
            _isSimul = isSimul;
            Log = log ?? new Logger(deviceId);
        }

        public int Open(SerialConnConfig config)
        {
            if (_isSimul) return (int)PortErrorCode.NONE_ERROR;
            try
            {
                string name = "COM" + config.PortNum;
                string dir = Environment.GetEnvironmentVariable("AURORA_COM_DIR");
                _port = new SerialPort(dir == null ? name : Path.Combine(dir, name), config.BaudRate, config.Parity, config.DataBits, config.StopBits);
                _readTimeout = config.ReadTimeout;
                _port.Open();
                return (int)PortErrorCode.NONE_ERROR;
            }
            catch (Exception e)
            {
                Log.E($"Open Failed. ( {e.Message} )", nameof(Open));
                _port = null;
                return (int)PortErrorCode.OPEN_FAILED;
            }
        }

        public int Close()
        {
            _port?.Close();
            _port = null;
            return ERR_OK;
        }

        public bool IsPortOpen()
        {
            return _port != null && _port.IsOpen;
        }

        public bool IsConnected()
        {
            return IsPortOpen();
        }

        public bool Write(byte[] data)
        {
            return Write(data, 0);
        }

        public bool Write(string data)
        {
            return Write(Encoding.Latin1.GetBytes(data), 0);
        }

        public bool Write(byte[] data, int offset)
        {
            if (!IsPortOpen()) return false;
            try
            {
                _port.Write(data, offset, data.Length - offset);
                return true;
            }
            catch (Exception e)
            {
                Log.W($"Write Failed. ( {e.Message} )", nameof(Write));
                return false;
            }
        }

        /// <summary>
        /// Waits up to ReadTimeout for a first byte, then takes what follows until the line is quiet.
        /// </summary>
        /// <returns>the number of bytes read, 0 when nothing came</returns>
        public int Read(byte[] buffer)
        {
            if (!IsPortOpen()) return 0;
            int count = 0;
            try
            {
                _port.ReadTimeout = _readTimeout;
                while (count < buffer.Length)
                {
                    count += _port.Read(buffer, count, buffer.Length - count);
                    _port.ReadTimeout = QUIET_GAP;
                }
            }
            catch (TimeoutException)
            {
            }
            catch (Exception e)
            {
                Log.W($"Read Failed. ( {e.Message} )", nameof(Read));
            }
            return count;
        }

        /// <summary>
        /// Drops left-over input, sends the request and reads the answer as Read does.
        /// </summary>
        public void ReadExisting(byte[] request, ref string received)
        {
            byte[] buffer = new byte[1024];
            received = SendFresh(request) ? Encoding.Latin1.GetString(buffer, 0, Read(buffer)) : "";
        }

        /// <summary>
        /// Drops left-over input, sends the request and returns the next line without CR/LF.
        /// </summary>
        /// <returns>the line, or null when none came within ReadTimeout</returns>
        public string WriteAndReadLine(string request)
        {
            if (!SendFresh(Encoding.Latin1.GetBytes(request))) return null;
            try
            {
                _port.ReadTimeout = _readTimeout;
                return _port.ReadLine().TrimEnd('\r');
            }
            catch (Exception e)
            {
                Log.W($"ReadLine Failed. ( {e.Message} )", nameof(WriteAndReadLine));
                return null;
            }
        }

        private bool SendFresh(byte[] request)
        {
            if (!IsPortOpen()) return false;
            _port.DiscardInBuffer();
            return Write(request);
        }
    }
}
