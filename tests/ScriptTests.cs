/*
 * Checks the T-SQL that SqlProcedureScriptor writes for a DataSet: an add and an update procedure
 * per table, with typed parameters and key filters. It also checks the progress events raised
 * while scripting and the refusal of a table without a primary key. SqlDbTypeConverter is tested
 * on its own, mapping column types to SQL type names. The last fact covers StatementFields as a
 * by-value collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DralaLin.Data.Script;
using Xunit;

namespace DralaLin.Data.Tests
{
	public class ScriptTests
	{
		/// <summary>
		/// Builds Id int, Name string of length 50 and Born DateTime. The named columns become the
		/// primary key; with no names the key is empty.
		/// </summary>
		internal static DataTable Table(string name, params string[] keys)
		{
			DataTable dt = new DataTable(name);
			dt.Columns.Add("Id", typeof(int));
			dt.Columns.Add("Name", typeof(string)).MaxLength = 50;
			dt.Columns.Add("Born", typeof(DateTime));
			dt.PrimaryKey = Array.ConvertAll(keys, k => dt.Columns[k]);
			return dt;
		}

		static string Script(IDataScriptor scriptor)
		{
			StringWriter writer = new StringWriter();
			// A fixed "\n" lets the expected texts match on any platform.
			writer.NewLine = "\n";
			scriptor.Script(writer);
			return writer.ToString();
		}

		[Fact]
		public void ScriptorWritesAddAndUpdateProcedures()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(Table("Person", "Id"));
			// The add procedure leaves out the key column Id and returns @@IDENTITY. The update
			// procedure takes every column, sets the non-key ones, and filters on the key.
			Assert.Equal(
				"create procedure spPersonAdd\n@Name varchar (50), \n@Born datetime\nas\n" +
				"\tinsert into Person (Name, Born)\n\t values (@Name, @Born)\n\tselect @@IDENTITY as Id\nreturn @@IDENTITY\nGO\n\n\n" +
				"create procedure spPersonUpd\n@Id int, \n@Name varchar (50), \n@Born datetime\nas\n" +
				"\tupdate Person set\n\t\tName = @Name, \n\t\tBorn = @Born\n\t\twhere Id = @Id\n" +
				"\tdeclare @RowCount int = @@ROWCOUNT\n\tselect @RowCount as Count\nreturn @RowCount\nGO\n\n",
				Script(new SqlProcedureScriptor(ds)));
		}

		[Fact]
		public void ScriptorReportsProgressPerTableAndPass()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(Table("A", "Id"));
			ds.Tables.Add(Table("B", "Id"));
			SqlProcedureScriptor scriptor = new SqlProcedureScriptor(ds);
			List<string> seen = new List<string>();
			// Handlers are attached through the class, the abstract base and the interface. Each
			// of the three must get all four reports: two tables, counted afresh in each of two
			// passes.
			scriptor.OnProgress += (s, e) => seen.Add("sql " + e.Completed + "/" + e.Total);
			((AbstractDataScriptor)scriptor).OnProgress += (s, e) => seen.Add("abstract " + e.Completed + "/" + e.Total);
			((IDataScriptor)scriptor).OnProgress += (s, e) => seen.Add("interface " + e.Completed + "/" + e.Total);
			Script(scriptor);
			foreach(string reference in new[] { "sql", "abstract", "interface" })
			{
				// Strips the prefix and its space, so "sql 1/2" becomes "1/2".
				Assert.Equal(new[] { "1/2", "2/2", "1/2", "2/2" }, seen.Where(s => s.StartsWith(reference + " ")).Select(s => s.Substring(reference.Length + 1)));
			}
		}

		[Fact]
		public void UpdateFiltersOnEveryKeyColumn()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(Table("Pair", "Id", "Name"));
			// A two-column key puts both columns into the filter, joined by "and".
			Assert.Contains("\t\twhere Id = @Id and Name = @Name\n", Script(new SqlProcedureScriptor(ds)));
		}

		[Fact]
		public void StringOfUnsetLengthIsVarcharMax()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(Table("Note", "Id"));
			ds.Tables[0].Columns["Name"].MaxLength = -1;
			// Splitting on the text and subtracting one counts its occurrences. Two are expected:
			// one in the add procedure and one in the update procedure.
			Assert.Equal(2, Script(new SqlProcedureScriptor(ds)).Split("@Name varchar (max)").Length - 1);
		}

		[Fact]
		public void ScriptorRefusesATableWithoutPrimaryKey()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(Table("Loose"));
			// The exception surfaces from Script, not from the constructor.
			Assert.Throws<ArgumentException>(() => Script(new SqlProcedureScriptor(ds)));
		}

		[Theory]
		[InlineData(typeof(string), 50, "varchar")]
		[InlineData(typeof(string), 300, "text")]
		[InlineData(typeof(int), -1, "int")]
		[InlineData(typeof(long), -1, "bigint")]
		[InlineData(typeof(bool), -1, "bit")]
		[InlineData(typeof(DateTime), -1, "datetime")]
		[InlineData(typeof(decimal), -1, "numeric")]
		[InlineData(typeof(Guid), -1, "uniqueidentifier")]
		[InlineData(typeof(byte[]), -1, "varbinary (max)")]
		[InlineData(typeof(TimeSpan), -1, "binary")]
		public void ConverterNamesTheSqlType(Type type, int length, string expected)
		{
			DataColumn col = new DataColumn("c", type);
			if (length > 0) col.MaxLength = length;
			Assert.Equal(expected, new SqlDbTypeConverter().GetDbType(col));
		}

		[Fact]
		public void StatementFieldsHoldFieldsByValue()
		{
			StatementField a = new StatementField("a", 1, false);
			StatementField b = new StatementField("b", "x", true);
			StatementFields fields = new StatementFields(new[] { a });
			fields.Insert(0, b);
			StatementFields copy = new StatementFields(fields);
			// b was inserted at index 0, so a sits at 1. A new field with the same parts is found
			// there, which shows fields are matched by value.
			Assert.Equal(1, copy.IndexOf(new StatementField("a", 1, false)));
			copy.Remove(b);
			Assert.False(copy.Contains(b));
			Assert.Equal("a", copy[0].Name);
			// The copy is separate: removing b from it leaves the source with both fields.
			Assert.Equal(2, fields.Count);
		}
	}
}
