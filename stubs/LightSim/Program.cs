// Stand-in for the light controllers, which are devices: it opens one end of a serial line (a
// socat pty pair), speaks the protocol of one controller type on it, keeps each channel's on/off
// state and brightness, and prints one decoded line for each frame it receives.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LightSim
{
    class Program
    {
        const byte ACK = 0x06, NAK = 0x15, STX = 0x02, ETX = 0x03;
        static readonly string[] Types = { "ALT_4CH", "ALT_8CH", "ERI", "LvsPn", "LCP", "IF", "EN", "PN" };

        static readonly int[] Value = new int[8];
        static readonly bool[] On = new bool[8];
        static string _type;
        static int _selected;
        static SerialPort _port;

        static int Main(string[] args)
        {
            if (args.Length != 2 || !Types.Contains(args[0]))
            {
                Console.Error.WriteLine($"usage: LightSim <{string.Join("|", Types)}> <port path>");
                return 2;
            }
            _type = args[0];
            _port = new SerialPort(args[1]) { ReadTimeout = SerialPort.InfiniteTimeout };
            _port.Open();
            Console.WriteLine($"{_type} controller on {args[1]}");

            var frame = new List<byte>();
            while (true)
            {
                frame.Add((byte)_port.ReadByte());
                if (!IsComplete(frame)) continue;
                Console.WriteLine(Handle(frame.ToArray()));
                frame.Clear();
            }
        }

        static bool IsComplete(List<byte> frame)
        {
            byte last = frame[frame.Count - 1];
            switch (_type)
            {
                case "ALT_4CH":
                case "ALT_8CH":
                    if (frame[0] == 0xEF) return frame.Count == (_type == "ALT_4CH" ? 10 : 14);
                    return last == '\n';
                case "ERI":
                    return last == '\r';
                case "EN":
                    return frame.Count == 6;
                case "LCP":
                case "IF":
                    return last == ETX;
                default:
                    return last == '\n';
            }
        }

        static string Handle(byte[] frame)
        {
            string text = Encoding.Latin1.GetString(frame);
            switch (_type)
            {
                case "ALT_4CH":
                case "ALT_8CH":
                    return frame[0] == 0xEF ? AltAll(frame) : AltChannel(text);
                case "ERI":
                    return Eri(text.TrimEnd('\r'));
                case "EN":
                    return En(frame);
                case "LCP":
                    return Lcp(text);
                case "IF":
                    return If(text);
                default:
                    return LvsPn(text);
            }
        }

        /// <summary>
        /// EF EF 00, the values, a checksum, EE EE: answered ?? when the checksum holds, else NG.
        /// </summary>
        static string AltAll(byte[] frame)
        {
            int n = _type == "ALT_4CH" ? 4 : 8;
            int[] values = frame.Skip(3).Take(n).Select(b => (int)b).ToArray();
            int sum = n == 4 ? values.Aggregate(0, (a, b) => a ^ b) : (values.Take(7).Aggregate(0, (a, b) => a ^ b) ^ (values[7] + 1)) & 0xFF;
            bool ok = frame[1] == 0xEF && frame[2] == 0 && frame[3 + n] == sum && frame[4 + n] == 0xEE && frame[5 + n] == 0xEE;
            Answer(ok ? "??" : "NG");
            if (!ok) return "bad frame " + Hex(frame) + ", answered NG";
            values.CopyTo(Value, 0);
            return "all = " + string.Join(",", values);
        }

        static string AltChannel(string text)
        {
            var m = Regex.Match(text, @"^L([0-7])(\d{3})\r\n$");
            return m.Success ? SetValue(Int(m, 1), Int(m, 2)) : Unknown(text);
        }

        static string Eri(string text)
        {
            var m = Regex.Match(text, @"^(seton|setbrightness) ([0-3]) (\d+)$");
            if (m.Success)
            {
                return m.Groups[1].Value == "seton" ? SetOn(Int(m, 2), Int(m, 3) == 1) : SetValue(Int(m, 2), Int(m, 3));
            }
            m = Regex.Match(text, @"^(geton|getbrightness) ([0-3])$");
            if (!m.Success) return Unknown(text);
            int ch = Int(m, 2);
            int state = m.Groups[1].Value == "geton" ? (On[ch] ? 1 : 0) : Value[ch];
            Answer($"{m.Groups[1].Value} 0 {ch} {state}\r\n");
            return $"{m.Groups[1].Value} ch {ch}: {state}";
        }

        /// <summary>
        /// LvsPn and PN: A, L and E lines, each answered ACK when well formed, else NAK.
        /// </summary>
        static string LvsPn(string text)
        {
            string line = null;
            var m = Regex.Match(text, @"^A(\d{3}),(\d{3}),(\d{3}),(\d{3})\r\n$");
            if (m.Success && Enumerable.Range(1, 4).All(i => Int(m, i) <= 255))
            {
                for (int i = 0; i < 4; i++) Value[i] = Int(m, i + 1);
                line = "all = " + string.Join(",", Value.Take(4));
            }
            if ((m = Regex.Match(text, @"^L([1-8])(\d{3})\r\n$")).Success && Int(m, 2) <= 255)
            {
                line = SetValue(Int(m, 1), Int(m, 2), 1);
            }
            if ((m = Regex.Match(text, @"^E([1-8])\r\n$")).Success)
            {
                line = SetOn(Int(m, 1), false, 1);
            }
            Answer(line != null ? ACK : NAK);
            return line ?? Unknown(text) + ", answered NAK";
        }

        /// <summary>
        /// 01 00 01 register data 04: register 34 holds the on/off bits, 20 the selected channel's
        /// bit, 28 the brightness step of the selected channel.
        /// </summary>
        static string En(byte[] frame)
        {
            bool ok = frame[0] == 0x01 && frame[1] == 0x00 && frame[2] == 0x01 && frame[5] == 0x04 && (frame[3] == 0x34 || frame[3] == 0x28 || frame[3] == 0x20 && frame[4] != 0);
            Answer(ok ? ACK : NAK);
            if (!ok) return "bad frame " + Hex(frame) + ", answered NAK";
            if (frame[3] == 0x20) return "select ch " + (_selected = System.Numerics.BitOperations.Log2(frame[4]));
            if (frame[3] == 0x28) return SetValue(_selected, frame[4]);
            for (int i = 0; i < 8; i++) On[i] = (frame[4] >> i & 1) == 1;
            return "on = " + string.Join(",", On.Select(on => on ? 1 : 0));
        }

        static string Lcp(string text)
        {
            var m = Regex.Match(text, "^\u0002([0-7])([of])\u0003$");
            if (m.Success) return SetOn(Int(m, 1), m.Groups[2].Value == "o");
            m = Regex.Match(text, "^\u0002([0-7])w(\\d{4})\u0003$");
            return m.Success ? SetValue(Int(m, 1), Int(m, 2)) : Unknown(text);
        }

        static string If(string text)
        {
            var m = Regex.Match(text, "^\u0002([1-8])(\\dON|OFF)\u0003$");
            if (m.Success) return SetOn(Int(m, 1), m.Groups[2].Value != "OFF", 1);
            m = Regex.Match(text, "^\u0002([1-8])(\\d{3})\u0003$");
            return m.Success ? SetValue(Int(m, 1), Int(m, 2), 1) : Unknown(text);
        }

        /// <param name="first">the number of the first channel on the wire</param>
        static string SetValue(int ch, int value, int first = 0)
        {
            Value[ch - first] = value;
            return $"ch {ch} = {value}";
        }

        static string SetOn(int ch, bool on, int first = 0)
        {
            On[ch - first] = on;
            return $"ch {ch} {(on ? "on" : "off")}";
        }

        static int Int(Match m, int group) => int.Parse(m.Groups[group].Value);

        static string Unknown(string text) => "unknown frame " + Hex(Encoding.Latin1.GetBytes(text));

        static string Hex(byte[] frame) => BitConverter.ToString(frame).Replace('-', ' ');

        static void Answer(string text) => _port.Write(Encoding.Latin1.GetBytes(text), 0, text.Length);

        static void Answer(byte b) => _port.Write(new[] { b }, 0, 1);
    }
}
