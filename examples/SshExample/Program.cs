/*
 * Run, on the main thread, exchanges version lines, logs in and opens the channel, while Read, on
 * a background thread, pumps socket bytes into ssh.Transport. Outgoing SSH bytes come back through
 * Write, Flush and Close onto the same socket. OnData and OnClose set the replied event that Run
 * waits on. Exit codes are 0 after a reply, 1 after a failed login or a timeout, and 2 for wrong
 * arguments.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Devart.Data.PostgreSql;
using Devart.Security.Ssh;

namespace SshExample
{
	// The caller's part of the SSH client: opens the socket, exchanges version lines, feeds the
	// transport from a reading thread, logs in with the connection string's SSH options and opens
	// a direct-tcpip channel to its Host:Port. There it sends PostgreSQL's SSLRequest and prints
	// the reply (one byte, 'S' or 'N').
	internal class Program : ISshStream, ISshChannelAcceptor, ISshDataWriter
	{
		private TcpClient tcp;

		private NetworkStream stream;

		private SshUserAuthenticator ssh;

		/// <summary>
		/// Set by OnData or by OnClose, so a closed channel also ends Run's wait and counts as
		/// received.
		/// </summary>
		private readonly ManualResetEvent replied = new ManualResetEvent(false);

		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: SshExample \"SSH Host=h;SSH Port=22;SSH User=u;SSH Password=p;Host=h;Port=5432\"");
				return 2;
			}
			return new Program().Run(new PgSqlConnectionStringBuilder(args[0]));
		}

		private int Run(PgSqlConnectionStringBuilder builder)
		{
			tcp = new TcpClient(builder.SshHost, builder.SshPort);
			stream = tcp.GetStream();
			string version = SshBinary.GetVersionString(SshProtocol.v2);
			byte[] line = Encoding.ASCII.GetBytes(version + "\r\n");
			stream.Write(line, 0, line.Length);
			string server;
			do
			{
				server = "";
				// Reading one byte at a time stops exactly at the newline and leaves every later
				// byte in the stream for Read to pass to the transport; at end of stream ReadByte
				// gives -1 and the line ends there.
				for (int b; (b = stream.ReadByte()) >= 0 && b != '\n';)
				{
					server += (char)b;
				}
			}
			while (server.Length > 0 && !server.StartsWith("SSH-"));
			// Trim drops the '\r' that the loop keeps before the '\n'.
			SshHostContext host = new SshHostContext(builder.SshUser, builder.SshPassword, AuthMethod.Password, null, StorageType.File, server.Trim(), version);
			ssh = new SshUserAuthenticator(host, this, builder.SshUser, builder.SshPassword);
			// Started before Authenticate so the server's replies reach ssh.Transport during
			// login; as a background thread it does not keep the process alive after Main returns.
			new Thread(Read) { IsBackground = true }.Start();
			AuthResult result = ssh.Authenticate(this);
			Console.WriteLine("SSH login to {0}:{1} as {2}: {3}", builder.SshHost, builder.SshPort, builder.SshUser, result == AuthResult.Success ? "success" : "failure");
			if (result != AuthResult.Success)
			{
				return 1;
			}
			ISshChannel channel = ssh.OpenDirectTcpipChannel(this, builder.Host, builder.Port, "127.0.0.1", 0);
			byte[] request = { 0, 0, 0, 8, 4, 210, 22, 47 };
			channel.Write(request, 0, request.Length);
			Console.WriteLine("sent {0} bytes to {1}:{2} through the channel", request.Length, builder.Host, builder.Port);
			// Waits at most 10 seconds; gives false, and so exit code 1, when neither OnData nor
			// OnClose came.
			bool received = replied.WaitOne(10000);
			ssh.Disconnect("done");
			return received ? 0 : 1;
		}

		private void Read()
		{
			byte[] buffer = new byte[65536];
			try
			{
				// A zero-byte read at end of stream or any exception ends the loop, and
				// Transport.Closed is called after it either way.
				for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0;)
				{
					ssh.Transport.Receive(buffer, 0, n);
				}
			}
			catch (Exception)
			{
			}
			ssh.Transport.Closed();
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public void Flush()
		{
			stream.Flush();
		}

		public void Close()
		{
			tcp.Close();
		}

		public void OnData(byte[] data, int offset, int count)
		{
			Console.WriteLine("received {0} byte(s): {1} \"{2}\"", count, HexFormatter.ToHexStringRange(data, offset, count), Encoding.ASCII.GetString(data, offset, count));
			replied.Set();
		}

		public void OnEof()
		{
		}

		public void OnClose(string reason)
		{
			Console.WriteLine("channel closed" + (reason == null ? "" : ": " + reason));
			replied.Set();
		}

		public void OnPrompts(string name, string instruction, string[] prompts, string[] responses)
		{
		}

		public void OnIgnore(byte[] data)
		{
		}

		public void OnDebug(bool alwaysDisplay, byte[] message)
		{
		}

		public void OnError(Exception exception, string message)
		{
			Console.Error.WriteLine("SSH error: " + message);
		}

		public void OnDisconnected()
		{
		}

		public void OnUnhandledPacket(byte type, byte[] data)
		{
		}

		public ChannelOpenResult OnForwardedChannelRequest(string connectedHost, int connectedPort, string originHost, int originPort)
		{
			return new ChannelOpenResult { ReasonCode = 1, Description = "not accepted" };
		}

		public void OnChannelAccepted(ISshDataWriter writer, ISshChannel channel)
		{
		}
	}
}
