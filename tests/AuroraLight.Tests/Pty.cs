using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Aurora.Api.Devices;
using Xunit;

namespace AuroraLight.Tests
{
    /// <summary>
    /// A socat pty pair: the driver opens COM{n} in AURORA_COM_DIR, the test plays the controller
    /// on the peer end.
    /// </summary>
    sealed class Pty : IDisposable
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "aurora-com-" + Environment.ProcessId);
        readonly Process _socat;
        readonly SerialPort _peer;
        readonly int _port;

        static Pty()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("AURORA_COM_DIR", Dir);
        }

        public Pty(int port)
        {
            _port = port;
            string peer = Path.Combine(Dir, "peer" + port);
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={Dir}/COM{port} pty,raw,echo=0,link={peer}");
            for (int i = 0; i < 100 && !(File.Exists(peer) && File.Exists($"{Dir}/COM{port}")); i++) Thread.Sleep(20);
            _peer = new SerialPort(peer) { ReadTimeout = 3000 };
            _peer.Open();
        }

        /// <summary>
        /// Points the config's serial connection at this pair.
        /// </summary>
        public T Configure<T>(T config) where T : IDeviceConfig
        {
            ((SerialConnConfig)config.ConnConfig).PortNum = _port;
            return config;
        }

        /// <summary>
        /// Reads as many bytes as expected and asserts that they are the expected ones.
        /// </summary>
        public void Expect(string text)
        {
            var got = new byte[text.Length];
            for (int n = 0; n < got.Length;) n += _peer.Read(got, n, got.Length - n);
            Assert.Equal(text, Encoding.Latin1.GetString(got));
        }

        public void Answer(string text) => _peer.Write(text);

        public void Reply(string request, string answer)
        {
            Expect(request);
            Answer(answer);
        }

        /// <summary>
        /// Asserts that nothing more was sent.
        /// </summary>
        public void ExpectNothing()
        {
            Thread.Sleep(200);
            Assert.Equal(0, _peer.BytesToRead);
        }

        public void Dispose()
        {
            _peer.Close();
            _socat.Kill();
            _socat.WaitForExit();
        }
    }
}
