// Stand-in for the maker's GigE Vision thermal camera (an RSE/TV model, 320x240), for what the IRAccess
// streaming camera classes (Selmetra.Thermography.GigE, StreamingCamera_impl) ask of it:
//   GVCP (UDP <address>:3956): discovery ack = the bootstrap block (manufacturer, model, serial, IP);
//     READREG/WRITEREG/READMEM/WRITEMEM on one register space (big-endian words). The camera's own
//     registers: SCP (0x0D00) takes the host's port on a write and reads back the camera's stream source
//     port; SCDA (0x0D18) the host's address; CCP (0x0A00) with the controlling host's address at 0x0A04;
//     acquisition start/stop (0xA000/0xA004, write 1); frame rate (0xA010); the calibration block at
//     0xB000 (its length, then the bytes the camera's calibration parser reads: tag 0x52696d01, range count,
//     a spare word, the packed date, then per range six floats, a curve count and 11 five-float curves).
//   GVSP (from the stream socket to SCDA:SCP while acquiring): leader, payload packets, trailer per frame;
//     the frame is 320x240 16-bit energies (little-endian, row by row), no header row: the frame's status
//     bits ride in the pixels' least significant bits (a length byte, then emission mode, range, ...).
// The scene is 30 C with a 40 C rectangle (x 160..239, y 80..159); energies come from the calibration curve
// the camera serves (E = U2*T^2 + U1*T + U0).
// Usage: GigECamera.exe <model> <serial> [address=127.0.0.1]; runs until stdin closes or it is killed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.GigECamera
{
	public static class Program
	{
		const int Width = 320, Height = 240, PacketData = 1400;
		const float U0 = 2000f, U1 = 50f, U2 = 0.5f;
		const uint SCP = 0x0D00, SCDA = 0x0D18, CCP = 0x0A00, CCPOwner = 0x0A04,
			AcquisitionStart = 0xA000, AcquisitionStop = 0xA004, FrameRate = 0xA010, CalDataStart = 0xB000;

		static readonly byte[] memory = new byte[0x10000];
		static UdpClient control, stream;
		static volatile bool acquiring;

		public static int Main(string[] args)
		{
			IPAddress address = IPAddress.Parse(args.Length > 2 ? args[2] : "127.0.0.1");
			control = new UdpClient(new IPEndPoint(address, 3956));
			stream = new UdpClient(new IPEndPoint(address, 0));
			Bootstrap(args[0], args[1], address);
			Calibration();
			new Thread(Serve) { IsBackground = true }.Start();
			new Thread(Stream) { IsBackground = true }.Start();
			Console.WriteLine("ready");
			Console.In.ReadToEnd();
			return 0;
		}

		static uint Get(uint a) { return Get(memory, (int)a); }
		static void Put(uint a, uint v) { memory[a] = (byte)(v >> 24); memory[a + 1] = (byte)(v >> 16); memory[a + 2] = (byte)(v >> 8); memory[a + 3] = (byte)v; }

		static void Bootstrap(string model, string serial, IPAddress address)
		{
			Put(0x0000, 0x00010002);                          // GigE Vision 1.2
			Put(0x0024, Get(address.GetAddressBytes(), 0));   // current IP
			Encoding.ASCII.GetBytes("Selmetra", 0, 8, memory, 0x48);
			Encoding.ASCII.GetBytes(model, 0, model.Length, memory, 0x68);
			Encoding.ASCII.GetBytes(serial, 0, serial.Length, memory, 0xD8);
			Put(0x0938, 3000);                                // heartbeat timeout
			Put(FrameRate, 9);
		}

		static uint Get(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }

		// One range, -20..120 C, one curve from -30 to 150 C.
		static void Calibration()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(0x52696d01);
			w.Write(1);                                       // ranges
			w.Write(0);
			w.Write((26 << 11) | (12 << 7) | (13 << 2) | 1);  // 2026-12-13, run 1
			foreach (float f in new[] { -20f, 120f, -20f, 120f, 2f, 2f })
				w.Write(f);
			w.Write(1u);                                      // curves
			foreach (float f in new[] { U0, U1, U2, -30f, 150f })
				w.Write(f);
			for (int i = 0; i < 10 * 5; i++)
				w.Write(0f);
			byte[] cal = ms.ToArray();
			Put(CalDataStart, (uint)cal.Length);
			cal.CopyTo(memory, CalDataStart + 4);
		}

		static void Serve()
		{
			for (;;)
			{
				IPEndPoint from = null;
				byte[] request;
				try { request = control.Receive(ref from); }
				catch (SocketException) { continue; }
				if (request.Length < 8 || request[0] != 0x42)
					continue;
				int command = request[2] << 8 | request[3];
				var ack = new MemoryStream();
				ushort status = 0;
				try
				{
					switch (command)
					{
						case 0x0002:                              // discovery
							ack.Write(memory, 0, 0xF8);
							break;
						case 0x0080:                              // READREG
							for (int i = 8; i + 4 <= request.Length; i += 4)
							{
								uint a = Get(request, i), v = a == SCP ? (uint)((IPEndPoint)stream.Client.LocalEndPoint).Port : Get(a);
								ack.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
							}
							break;
						case 0x0082:                              // WRITEREG
							int written = 0;
							for (int i = 8; i + 8 <= request.Length; i += 8, written++)
								Write(Get(request, i), Get(request, i + 4), from.Address);
							ack.Write(new byte[] { 0, 0, (byte)(written >> 8), (byte)written }, 0, 4);
							break;
						case 0x0084:                              // READMEM
							{
								uint a = Get(request, 8);
								int count = request[14] << 8 | request[15];
								ack.Write(request, 8, 4);
								ack.Write(memory, (int)a, Math.Min(count, memory.Length - (int)a));
							}
							break;
						case 0x0086:                              // WRITEMEM
							{
								uint a = Get(request, 8);
								Array.Copy(request, 12, memory, a, request.Length - 12);
								ack.Write(new byte[] { 0, 0, (byte)((request.Length - 12) >> 8), (byte)(request.Length - 12) }, 0, 4);
							}
							break;
						default:
							status = 0x8001;                      // not implemented
							break;
					}
				}
				catch (Exception)
				{
					status = 0x8003;                          // invalid address
					ack.SetLength(0);
				}
				if ((request[1] & 0x01) == 0 && command != 0x0002)
					continue;                                 // no acknowledge asked
				byte[] body = ack.ToArray();
				byte[] reply = new byte[8 + body.Length];
				reply[0] = (byte)(status >> 8); reply[1] = (byte)status;
				reply[2] = 0; reply[3] = (byte)(command + 1);
				reply[4] = (byte)(body.Length >> 8); reply[5] = (byte)body.Length;
				reply[6] = request[6]; reply[7] = request[7];
				body.CopyTo(reply, 8);
				control.Send(reply, reply.Length, from);
			}
		}

		static void Write(uint a, uint v, IPAddress from)
		{
			if (a == AcquisitionStart && v == 1)
				acquiring = true;
			else if (a == AcquisitionStop && v == 1)
				acquiring = false;
			else
				Put(a, v);
			if (a == CCP)
				Put(CCPOwner, v == 0 ? 0 : Get(from.GetAddressBytes(), 0));
		}

		static float Scene(int x, int y)
		{
			return (x >= 160 && x < 240 && y >= 80 && y < 160) ? 40f : 30f;
		}

		static byte[] Frame()
		{
			byte[] frame = new byte[Width * Height * 2];
			// Status bits: length byte 14 (15 bits follow), emission mode 0, range 0 (the first), rest 0.
			int[] bits = new int[8 + 15];
			for (int i = 0; i < 8; i++)
				bits[i] = (14 >> (7 - i)) & 1;
			for (int y = 0, p = 0; y < Height; y++)
				for (int x = 0; x < Width; x++, p++)
				{
					float t = Scene(x, y);
					int e = (int)Math.Round((U2 * t + U1) * t + U0);
					if (p < bits.Length)
						e = (e & ~1) | bits[p];
					frame[2 * p] = (byte)e;
					frame[2 * p + 1] = (byte)(e >> 8);
				}
			return frame;
		}

		static void Stream()
		{
			byte[] frame = Frame();
			ushort block = 0;
			for (;;)
			{
				Thread.Sleep((int)(1000 / Math.Max(1u, Get(FrameRate))));
				uint port = Get(SCP), ip = Get(SCDA);
				if (!acquiring || port == 0 || ip == 0)
					continue;
				var to = new IPEndPoint(new IPAddress(new[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip }), (int)port);
				if (++block == 0xFFFF)
					block = 1;
				int id = 0;
				Send(to, block, 0x01, id++, new byte[] { 0, 0, 0, 1 });              // leader: image payload
				for (int offset = 0; offset < frame.Length; offset += PacketData)
				{
					byte[] data = new byte[Math.Min(PacketData, frame.Length - offset)];
					Array.Copy(frame, offset, data, 0, data.Length);
					Send(to, block, 0x03, id++, data);
				}
				Send(to, block, 0x02, id, new byte[] { 0, 0, 0, 1 });                // trailer
			}
		}

		static void Send(IPEndPoint to, ushort block, byte format, int packetId, byte[] data)
		{
			byte[] packet = new byte[8 + data.Length];
			packet[2] = (byte)(block >> 8); packet[3] = (byte)block;
			packet[4] = format;
			packet[5] = (byte)(packetId >> 16); packet[6] = (byte)(packetId >> 8); packet[7] = (byte)packetId;
			data.CopyTo(packet, 8);
			try { stream.Send(packet, packet.Length, to); }
			catch (SocketException) { }
		}
	}
}
