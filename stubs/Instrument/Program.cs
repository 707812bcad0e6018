// Stand-in for the weighing instrument that 002_InstrumentManager talks to over a serial port.
// It is the Modbus RTU slave the program's ModbusHelper expects: holding registers (FC3 read,
// FC16 write), 256-byte flash pages (FC35 read, FC36 write), commands written to register 5 and
// confirmed through the echo register, configuration sectors found through registers 106-107.
// Usage: Instrument DEVICE DATA.json [ANNOUNCE]. DEVICE is its end of a socat pty pair; once it
// listens it prints ANNOUNCE (the program's end). Each stdin line "load <mV/V>" sets the load.
// The data file's badCrcReplies gives that many first replies a wrong CRC.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Instrument
{
    public sealed class Area
    {
        public int Address { get; set; }
        public int Size { get; set; }
        public byte Fill { get; set; }
    }

    public sealed class Sector
    {
        public int Index { get; set; }
        public Dictionary<string, int> Tags { get; set; }
    }

    public sealed class Cell
    {
        public int Unit { get; set; }
        public int Decimals { get; set; }
        public double ZeroMvv { get; set; }
        public double FullScaleMvv { get; set; }
        public int FullScale { get; set; }
        public double Load { get; set; }
        public int StableMs { get; set; }
    }

    public sealed class Channels
    {
        public int Count { get; set; }
        public int Connected { get; set; }
        public int Active { get; set; }
    }

    public sealed class Data
    {
        public byte Address { get; set; }
        public Dictionary<string, ushort> Registers { get; set; }
        public ushort Echo { get; set; }
        public ushort FlagMetrico { get; set; }
        public ushort Mvv { get; set; }
        public ushort Weighte10 { get; set; }
        public ushort PwdSeed { get; set; }
        public ushort PwdUser { get; set; }
        public ushort CalibPointIndex { get; set; }
        public ushort CalibWeight { get; set; }
        public ushort SwCode { get; set; }
        public ushort AddPointCalib { get; set; }
        public ushort DelPointCalib { get; set; }
        public ushort ResetCalib { get; set; }
        public List<ushort> MetricCommands { get; set; }
        public ushort PasswordKey { get; set; }
        public int RebootMs { get; set; }
        public Cell Weight { get; set; }
        public Channels Channels { get; set; }
        public Dictionary<string, Area> Areas { get; set; }
        public List<Sector> Sectors { get; set; }
        public int BadCrcReplies { get; set; }
    }

    public sealed class Device
    {
        private static readonly byte[] Menu = { 0x00, 0x4D, 0x00, 0x45, 0x00, 0x4E, 0x00, 0x55 };
        private static readonly byte[] Over = { 0x00, 0x4F, 0x00, 0x56, 0x00, 0x45, 0x00, 0x52 };
        // FC35 pages from 0x1000 up give the formatted view of a configuration sector (header,
        // tags, MENU, OVER); below it, FC35 and FC36 address the flash as it is stored.
        private const int ViewPages = 0x1000;

        private readonly Data data;
        private readonly object sync = new object();
        private readonly Random random = new Random();
        private readonly ushort[] regs = new ushort[65536];
        private readonly Dictionary<int, byte[]> pages = new Dictionary<int, byte[]>();
        private readonly List<(int Mvv, int Weight, bool Zero)> points = new List<(int, int, bool)>();
        private double load;
        private DateTime loadChanged = DateTime.MinValue;
        private DateTime silentUntil = DateTime.MinValue;
        private long zeroOffset;
        private long tare;
        private bool net;
        private bool authenticated;
        private bool lookupArmed;
        private int activeChannels;
        private int certificateWeight;
        private int certificateMvv;

        public Device(Data data)
        {
            this.data = data;
            foreach (var r in data.Registers)
                regs[int.Parse(r.Key)] = r.Value;
            load = data.Weight.Load;
            activeChannels = data.Channels.Active;
            FactoryReset();
        }

        public void SetLoad(double mvv)
        {
            lock (sync)
            {
                load = mvv;
                loadChanged = DateTime.Now;
            }
        }

        private void FactoryReset()
        {
            pages.Clear();
            foreach (var area in data.Areas.Values)
                for (int a = area.Address; a < area.Address + Math.Max(area.Size, 1); a += 256)
                    pages[a / 256] = Enumerable.Repeat(area.Fill, 256).ToArray();
            foreach (var sector in data.Sectors)
            {
                var raw = new List<byte>();
                foreach (var tag in sector.Tags)
                {
                    raw.AddRange(Encoding.ASCII.GetBytes(tag.Key));
                    raw.AddRange(BitConverter.GetBytes(tag.Value));
                }
                raw.AddRange(Enumerable.Repeat((byte)0xFF, 4096 - raw.Count));
                for (int p = 0; p < 16; p++)
                    pages[sector.Index * 16 + p] = raw.Skip(256 * p).Take(256).ToArray();
            }
            points.Clear();
            points.Add(((int)Math.Round(data.Weight.ZeroMvv * 1e6), 0, true));
            zeroOffset = 0;
        }

        public byte[] Handle(byte[] req)
        {
            lock (sync)
            {
                // A frame with a wrong CRC, for another address or during a restart gets no answer.
                if (DateTime.Now < silentUntil || req[0] != data.Address || !Crc(req).SequenceEqual(req.Skip(req.Length - 2)))
                    return null;

                int start = (req[2] << 8) | req[3];
                int count = (req[4] << 8) | req[5];
                switch (req[1])
                {
                    case 3:
                        // A count outside 1 to 125 gets exception code 2 here, the same code as a
                        // range past the last register; the Modbus specification answers a bad
                        // count with code 3 and keeps code 2 for the address check.
                        if (count < 1 || count > 125 || start + count > regs.Length)
                            return Frame(req[0], 0x83, 2);
                        Refresh();
                        var reply = new List<byte> { req[0], 3, (byte)(2 * count) };
                        for (int i = start; i < start + count; i++)
                            reply.AddRange(new[] { (byte)(regs[i] >> 8), (byte)regs[i] });
                        return Frame(reply.ToArray());
                    case 16:
                        // A count outside 1 to 123, or a byte count other than twice the count,
                        // also gets exception code 2 in this stub, where the Modbus specification
                        // answers both with code 3.
                        if (count < 1 || count > 123 || req[6] != 2 * count || start + count > regs.Length)
                            return Frame(req[0], 0x90, 2);
                        for (int i = 0; i < count; i++)
                            Write(start + i, (ushort)((req[7 + 2 * i] << 8) | req[8 + 2 * i]));
                        if (lookupArmed && start <= 107 && start + count > 106)
                            Lookup();
                        return Frame(req[0], 16, req[2], req[3], req[4], req[5]);
                    case 35:
                        return Frame(new[] { req[0], req[1], req[2], req[3] }.Concat(ReadPage(start)).ToArray());
                    case 36:
                        pages[start % ViewPages] = req.Skip(4).Take(256).ToArray();
                        return Frame(req[0], req[1], req[2], req[3]);
                }
                return null;
            }
        }

        private void Write(int reg, ushort value)
        {
            regs[reg] = value;
            if (reg == 5)
                Command(value);
            else if (reg == 108)
                regs[data.SwCode] = value;
            else if (reg == 109)
                regs[3] = value;
        }

        private void Command(ushort c)
        {
            ushort echo = c;
            bool legal = regs[data.FlagMetrico] != 0 && regs[data.FlagMetrico] != 32;
            long gross = (long)Math.Round(Calibrated(Micro) - zeroOffset);

            if (legal && !authenticated && data.MetricCommands.Contains(c))
                echo = 4;
            else if (data.Areas.TryGetValue(c.ToString(), out var area))
            {
                regs[50] = (ushort)(area.Address >> 16);
                regs[51] = (ushort)area.Address;
                regs[52] = (ushort)area.Size;
                if (c == 1128)
                    regs[53] = regs[78];
            }
            else if (c == data.AddPointCalib)
            {
                int m = Micro;
                if (points.Any(p => p.Mvv == m))
                    echo = 65533;
                else
                    points.Add((m, Get32(data.CalibWeight), false));
            }
            else if (c == data.DelPointCalib)
            {
                var sorted = points.OrderBy(p => p.Mvv).ToList();
                int i = regs[data.CalibPointIndex];
                if (i >= sorted.Count || sorted[i].Zero)
                    echo = 65533;
                else
                    points.Remove(sorted[i]);
            }
            else if (c == data.ResetCalib)
                points.RemoveAll(p => !p.Zero);
            else
            {
                switch (c)
                {
                    case 7:
                        tare = gross;
                        net = true;
                        break;
                    case 8:
                        zeroOffset += gross;
                        break;
                    case 9:
                        tare = 0;
                        net = false;
                        break;
                    case 100:
                        points.RemoveAll(p => p.Zero);
                        points.Add((Micro, 0, true));
                        zeroOffset = 0;
                        break;
                    // Calibration from a certificate: the weight and the mV/V are taken from their
                    // registers, then the point (or the zero) is added at that mV/V.
                    case 103:
                        certificateWeight = Get32(data.CalibWeight);
                        break;
                    case 108:
                        certificateMvv = Get32(data.Mvv);
                        break;
                    case 109:
                    case 112:
                        if (points.Any(p => p.Mvv == certificateMvv && (c == 109 || !p.Zero)))
                            echo = 65533;
                        else if (c == 109)
                            points.Add((certificateMvv, certificateWeight, false));
                        else
                        {
                            points.RemoveAll(p => p.Zero);
                            points.Add((certificateMvv, 0, true));
                            zeroOffset = 0;
                        }
                        break;
                    case 120:
                        regs[data.PwdSeed] = (ushort)random.Next(1, 65536);
                        authenticated = false;
                        break;
                    case 121:
                        authenticated = regs[data.PwdUser] == (ushort)(regs[data.PwdSeed] ^ data.PasswordKey);
                        regs[data.PwdUser] = (ushort)(authenticated ? 0 : 1);
                        break;
                    case 700:
                        lookupArmed = true;
                        break;
                    case 701:
                        FactoryReset();
                        break;
                    case 6044:
                        int z = points.FindIndex(p => p.Zero);
                        points[z] = (points[z].Mvv, -Get32(50), true);
                        break;
                    case 6050:
                        regs[415] = regs[385];
                        if (regs[385] > data.Channels.Count)
                            echo = 65533;
                        break;
                    case 6088:
                        regs[385] = (ushort)data.Channels.Connected;
                        break;
                    case 6094:
                        activeChannels = data.Channels.Connected;
                        break;
                    // Each channel's load in % of the nominal span ×10, not zeroed, in the swap area;
                    // an active channel without a cell connected reads 9998 (channel error).
                    case 6098:
                        for (int i = 0; i < data.Channels.Count; i++)
                        {
                            bool on = (activeChannels >> i & 1) == 1;
                            bool cell = (data.Channels.Connected >> i & 1) == 1;
                            regs[385 + i] = (ushort)(short)(!on ? 0 : cell ? Math.Round(load / data.Weight.FullScaleMvv * 1000) : 9998);
                        }
                        break;
                    case 6124:
                        activeChannels = regs[385];
                        break;
                    case 9999:
                        silentUntil = DateTime.Now.AddMilliseconds(data.RebootMs);
                        tare = 0;
                        net = false;
                        authenticated = false;
                        echo = 0;
                        break;
                    case 19:
                    case 20:
                    case 702:
                    case 6046:
                    case 6048:
                    case 6052:
                    case 6086:
                    case 6090:
                    case 6100:
                    case 6741:
                        break;
                    default:
                        echo = 65535;
                        break;
                }
            }

            // Multichannel commands answer in register 416, the others (the current measure 6100
            // too) in the echo register.
            regs[c > 6044 && c <= 6124 && c != 6100 ? 416 : data.Echo] = echo;
        }

        // Command 700 arms the lookup; the 4-character name then written to 106-107 is answered
        // there with 0 and the index of the sector holding it (255 when no sector has it).
        private void Lookup()
        {
            var name = Encoding.ASCII.GetString(new[] { (byte)(regs[106] >> 8), (byte)regs[106], (byte)(regs[107] >> 8), (byte)regs[107] });
            var sector = data.Sectors.FirstOrDefault(s => Tags(s.Index).Any(t => t.Name == name));
            regs[106] = 0;
            regs[107] = (ushort)(sector?.Index ?? 255);
            lookupArmed = false;
        }

        private byte[] Page(int page) => pages.TryGetValue(page, out var bytes) ? bytes : Enumerable.Repeat((byte)0xFF, 256).ToArray();

        private byte[] ReadPage(int page)
        {
            if (page < ViewPages)
                return Page(page);

            int sector = (page - ViewPages) / 16;
            var tags = Tags(sector);
            var view = new List<byte> { 0x87, (byte)sector, 0, 0 };
            view.AddRange(BitConverter.GetBytes(tags.Count));
            view.AddRange(tags.SelectMany(t => t.Record));
            view.AddRange(Menu);
            view.AddRange(Over);
            view.AddRange(Enumerable.Repeat((byte)0xFF, 4096));
            return view.Skip(256 * ((page - ViewPages) % 16)).Take(256).ToArray();
        }

        // The stored records of a sector: 4 printable ASCII characters and an Int32, up to the
        // first record that is not one (erased flash, MENU, OVER).
        private List<(string Name, byte[] Record)> Tags(int sector)
        {
            var bytes = Enumerable.Range(sector * 16, 16).SelectMany(Page).ToArray();
            var tags = new List<(string, byte[])>();
            for (int i = 0; i < bytes.Length; i += 8)
            {
                if (bytes.Skip(i).Take(4).Any(b => b < 0x20 || b > 0x7E))
                    break;
                tags.Add((Encoding.ASCII.GetString(bytes, i, 4), bytes.Skip(i).Take(8).ToArray()));
            }
            return tags;
        }

        private int Micro => (int)Math.Round(load * 1e6);

        // Weight in counts for a signal in µV/V: the line through the two nearest calibration
        // points, or through the zero point with the nominal span while it is the only one.
        private double Calibrated(int micro)
        {
            var p = points.OrderBy(x => x.Mvv).ToList();
            if (p.Count == 1)
                return p[0].Weight + (double)(micro - p[0].Mvv) * data.Weight.FullScale / (data.Weight.FullScaleMvv * 1e6);
            int i = 1;
            while (i < p.Count - 1 && micro > p[i].Mvv)
                i++;
            return p[i - 1].Weight + (double)(micro - p[i - 1].Mvv) * (p[i].Weight - p[i - 1].Weight) / (p[i].Mvv - p[i - 1].Mvv);
        }

        private void Refresh()
        {
            var cell = data.Weight;
            double counts = Calibrated(Micro) - zeroOffset;
            long gross = (long)Math.Round(counts);
            long netWeight = gross - tare;

            ushort status = 0;
            if (gross > cell.FullScale)
                status |= 8;
            if (gross < 0)
                status |= 128;
            if (netWeight < 0)
                status |= 256;
            if (net)
                status |= 1024;
            if ((DateTime.Now - loadChanged).TotalMilliseconds >= cell.StableMs)
                status |= 2048;

            regs[6] = status;
            Put32(7, (int)Math.Abs(gross));
            Put32(9, (int)Math.Abs(netWeight));
            regs[13] = (ushort)((cell.Unit << 8) | cell.Decimals);
            Put32(data.Weighte10, (int)Math.Round(counts * 10));
            Put32(data.Weighte10 + 2, (int)Math.Round((counts - tare) * 10));
            Put32(data.Mvv, Micro);

            // Channel status (active channels in the high byte), % of full scale ×10 and mV/V ×1000;
            // the load is spread evenly, so each active channel sees the whole signal.
            regs[157] = (ushort)((activeChannels & 0xFF) << 8);
            regs[158] = (ushort)((activeChannels >> 8 & 0xFF) << 8);
            for (int i = 0; i < data.Channels.Count; i++)
            {
                bool on = (activeChannels >> i & 1) == 1;
                regs[i < 8 ? 287 + i : 312 + i] = (ushort)(short)(on ? Math.Round(load / cell.FullScaleMvv * 1000) : 0);
                regs[i < 8 ? 295 + i : 320 + i] = (ushort)(short)(on ? Math.Round(load * 1000) : 0);
            }
        }

        private int Get32(int reg) => (regs[reg] << 16) | regs[reg + 1];

        private void Put32(int reg, int value)
        {
            regs[reg] = (ushort)(value >> 16);
            regs[reg + 1] = (ushort)value;
        }

        // Modbus CRC-16 (0xFFFF, 0xA001) over all but the last two bytes, low byte first, as
        // the program's CalcHelper.CalcCRC_CCITT computes it.
        public static byte[] Crc(byte[] message)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < message.Length - 2; i++)
            {
                crc ^= message[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        private static byte[] Frame(params byte[] body)
        {
            var frame = body.Concat(new byte[2]).ToArray();
            Crc(frame).CopyTo(frame, frame.Length - 2);
            return frame;
        }
    }

    public static class Program
    {
        // Request length by function code, 0 while the header is still incomplete, -1 for a
        // function the instrument does not know.
        private static int FrameLength(List<byte> frame)
        {
            if (frame.Count < 2)
                return 0;
            switch (frame[1])
            {
                case 3:
                    return 8;
                case 16:
                    return frame.Count < 7 ? 0 : 9 + frame[6];
                case 35:
                    return 6;
                case 36:
                    return 263;
                default:
                    return -1;
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Instrument DEVICE DATA.json [ANNOUNCE]");
                return 2;
            }

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(args[1]), options);
            var device = new Device(data);

            using var port = new SerialPort(args[0]);
            port.Open();
            Console.WriteLine(args.Length > 2 ? args[2] : args[0]);

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 2 && words[0] == "load" && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var mvv))
                        device.SetLoad(mvv);
                }
            }) { IsBackground = true }.Start();

            var frame = new List<byte>();
            var buffer = new byte[512];
            var lastRead = DateTime.MinValue;
            while (true)
            {
                // Reads wait without a timeout: on Linux a read that timed out can still take the
                // bytes that come next.
                int n = port.BaseStream.Read(buffer, 0, buffer.Length);

                // A pause ends whatever partial frame was pending.
                if ((DateTime.Now - lastRead).TotalMilliseconds > 50)
                    frame.Clear();
                lastRead = DateTime.Now;
                frame.AddRange(buffer.Take(n));

                int length;
                while ((length = FrameLength(frame)) != 0 && frame.Count >= length)
                {
                    if (length < 0)
                    {
                        frame.Clear();
                        break;
                    }
                    var reply = device.Handle(frame.Take(length).ToArray());
                    frame.RemoveRange(0, length);
                    if (reply != null && data.BadCrcReplies-- > 0)
                        reply[reply.Length - 1] ^= 0xFF;
                    if (reply != null)
                        port.Write(reply, 0, reply.Length);
                }
            }
        }
    }
}
