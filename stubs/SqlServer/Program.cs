// A stand-in for SQL Server, which can't be had on these machines. It speaks the TDS protocol as
// System.Data.SqlClient uses it, on 127.0.0.1 at the port given when it starts, and keeps each
// database in a SQLite file (Microsoft.Data.Sqlite) named after the login's database, in the
// folder given when it starts. It answers what the library's jobs send, and no more.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	public static class Program
	{
		/// <summary>
		/// Usage: SqlServer PORT FOLDER
		/// </summary>
		public static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, databases in {1}", ((IPEndPoint)listener.LocalEndpoint).Port, args[1]);
			Serve(listener, args[1]);
		}

		/// <summary>
		/// Answers every connection that the listener accepts, each on its own thread.
		/// </summary>
		public static void Serve(TcpListener listener, string folder)
		{
			Directory.CreateDirectory(folder);
			while(true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new Session(client, folder).Run()) { IsBackground = true }.Start();
			}
		}
	}
}
