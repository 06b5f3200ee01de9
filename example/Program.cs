using System;
using System.IO;
using DralaLin.Data.Config;
using DralaLin.Data.Script;

namespace DralaLin.Data.Example
{
	/// <summary>
	/// Runs SQL statements on a named connection of connections.xml, then writes the insert and
	/// update procedures for the tables of that database.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Usage: Example NAME [SQL ...]
		/// </summary>
		public static void Main(string[] args)
		{
			SqlConnectionList list = new SqlConnectionList(Path.Combine(AppContext.BaseDirectory, "connections.xml"));
			using(IConnectionManager manager = list.GetConnection(args[0]))
			{
				for(int i = 1; i < args.Length; i++)
				{
					manager.ExecuteNonQuery(args[i]);
				}
				new SqlProcedureScriptor(new SqlSchemaBuilder(manager).BuildSchema()).Script(Console.Out);
			}
		}
	}
}
