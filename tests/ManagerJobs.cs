/*
 * Runs one fixed sequence of work against any IConnectionManager on a freshly created table, so
 * every provider's tests share the same checks. The steps are a parameterised insert, a read back
 * through a data reader, a committed and a rolled-back transaction, Fill and FillSchema, and a
 * query through a clone. Callers pass the parameter markers their provider understands: "?" for
 * positional ones, or "@Id" and "@Name" for named ones. The steps depend on each other's rows, so
 * their order matters.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DralaLin.Data.Tests
{
	/// <summary>
	/// The jobs that every connection manager offers, run on a new table.
	/// </summary>
	internal static class ManagerJobs
	{
		/// <summary>
		/// Returns the "Name" column of each row as text, in row order.
		/// </summary>
		internal static string[] Names(DataTable dt)
		{
			return dt.Rows.Cast<DataRow>().Select(r => r["Name"].ToString()).ToArray();
		}

		/// <param name="id">The marker of the first parameter, the second is "Name" in the same form.</param>
		internal static void Run(IConnectionManager m, string table, string id, string name)
		{
			m.ExecuteNonQuery("create table " + table + " (Id int primary key, Name varchar(50))");
			// With positional "?" markers the order of adding decides the binding: @Id fills the
			// first marker and @Name the second.
			m.AddParameter("@Id", 1);
			m.AddParameter("@Name", "one");
			Assert.Equal(1, m.ExecuteNonQuery("insert into " + table + " (Id, Name) values (" + id + ", " + name + ")"));
			// Drops the two parameters before the later statements, which take none.
			m.ResetCommand();
			IDataReader reader = m.ExecuteReader("select Name from " + table);
			Assert.True(reader.Read());
			Assert.Equal("one", reader.GetString(0));
			reader.Close();

			m.BeginTransaction();
			m.ExecuteNonQuery("insert into " + table + " (Id, Name) values (2, 'two')");
			m.Commit();
			// Row 2 was committed above. Row 3 is visible inside this open transaction, so the
			// count is 3, but the rollback removes it again.
			m.BeginTransaction();
			m.ExecuteNonQuery("insert into " + table + " (Id, Name) values (3, 'three')");
			Assert.Equal(3, m.Fill("select Id from " + table).Tables[0].Rows.Count);
			Assert.Equal(2, m.FillSchema(table).Columns.Count);
			m.Rollback();
			// Only Ids 1 and 2 are left, so exactly one row is updated.
			Assert.Equal(1, m.ExecuteNonQuery("update " + table + " set Name = 'TWO' where Id = 2"));

			DataSet ds = m.Fill("select Id, Name from " + table + " order by Id");
			Assert.Equal(new[] { "one", "TWO" }, Names(ds.Tables[0]));

			DataTable schema = m.FillSchema(table);
			Assert.Equal(new[] { "Id", "Name" }, schema.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			Assert.Equal("Id", Assert.Single(schema.PrimaryKey).ColumnName);
			// FillSchema gives the columns and the key but no data.
			Assert.Equal(0, schema.Rows.Count);

			// The clone sees the same two committed rows and is disposed on its own.
			using(IConnectionManager clone = (IConnectionManager)m.Clone())
			{
				Assert.Equal(2, clone.Fill("select * from " + table).Tables[0].Rows.Count);
			}
		}
	}
}
