/*
 * Writes T-SQL create procedure scripts for every table in a DataSet: first an spTableAdd insert
 * procedure for each table, then an spTableUpd update procedure for each table, with every batch
 * ending in GO. Column types come from SqlDbTypeConverter and key columns from
 * DataTable.PrimaryKey. Progress is raised through the class's own event after each table in each
 * pass.
 */
using System;
using System.IO;
using System.Data;

namespace DralaLin.Data.Script
{
	public class SqlProcedureScriptor : AbstractDataScriptor, IDbProcedureScriptor, IDataScriptor
	{
		private DataSet data;
		
		/// <summary>
		/// Backing delegate for the overridden OnProgress; the base class keeps a separate private
		/// one, so progress is raised through this field.
		/// </summary>
		private event ProgressHandler OnProgressEvent;
		/// <summary>
		/// Overrides the base event, so a handler attached through any reference receives progress.
		/// </summary>
		public override event ProgressHandler OnProgress
		{
			add
			{
				lock(this)
				{
					this.OnProgressEvent += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.OnProgressEvent -= value;
				}
			}
		}
		
		public SqlProcedureScriptor(DataSet data)
		{
			this.data = data;
		}

		/// <summary>
		/// All Add procedures are written before any Upd procedure, so a progress handler sees the
		/// count run from 1 to the table count twice.
		/// </summary>
		public override void Script(System.IO.TextWriter writer)
		{
			this.ScriptAdd(writer);
			writer.WriteLine();
			this.ScriptUpd(writer);
		}
		
		protected void ScriptAdd(TextWriter writer)
		{
			int count = 0;
			bool first;
			bool key;
			string type;
			foreach(DataTable dt in this.data.Tables)
			{
				writer.WriteLine("create procedure sp" + dt.TableName + "Add");

				first = true;
				foreach(DataColumn dc in dt.Columns)
				{
					key = false;
					// Key columns are matched by name and left out of the parameter, column and
					// values lists; a table without a primary key gets every column.
					foreach(DataColumn pk in dt.PrimaryKey)
					{
						if(dc.ColumnName.Equals(pk.ColumnName))
						{
							key = true;
							break;
						}
					}
					if(!key)
					{
						if(!first)
						{
							// WriteLine puts the comma at the end of the previous parameter line,
							// so each parameter starts on a new line.
							writer.WriteLine(", ");
						}
						type = SqlDbTypeConverter.GetDbDataType(dc);
						if(type.Equals("varchar"))
						{
							// For example, MaxLength 50 gives "varchar (50)". A MaxLength of -1,
							// length not set, gives "varchar (max)".
							type += dc.MaxLength < 0 ? " (max)" : " (" + dc.MaxLength + ")";
						}
						writer.Write("@{0} {1}", dc.ColumnName, type);
						first = false;
					}
				}
				writer.WriteLine();

				writer.WriteLine("as");

				writer.Write("\tinsert into ");
				writer.Write(dt.TableName + " (");
				first = true;
				foreach(DataColumn dc in dt.Columns)
				{
					key = false;
					foreach(DataColumn pk in dt.PrimaryKey)
					{
						if(dc.ColumnName.Equals(pk.ColumnName))
						{
							key = true;
							break;
						}
					}
					if(!key)
					{
						if(!first)
						{
							writer.Write(", ");
						}
						writer.Write(dc.ColumnName);
						first = false;
					}
				}
				writer.Write(")");
				writer.WriteLine();

				writer.Write("\t values (");
				first = true;
				foreach(DataColumn dc in dt.Columns)
				{
					key = false;
					foreach(DataColumn pk in dt.PrimaryKey)
					{
						if(dc.ColumnName.Equals(pk.ColumnName))
						{
							key = true;
							break;
						}
					}
					if(!key)
					{
						if(!first)
						{
							writer.Write(", ");
						}
						writer.Write("@" + dc.ColumnName);
						first = false;
					}
				}
				writer.WriteLine(")");

				// The new row's identity is given both as a one-row result set with column Id and
				// as the procedure's return code.
				writer.WriteLine("\tselect @@IDENTITY as Id");
				writer.WriteLine("return @@IDENTITY");
				writer.WriteLine("GO");
				writer.WriteLine();
				
				if(this.OnProgressEvent != null)
				{
					this.OnProgressEvent(
						this, new ProgressArgs(this.data.Tables.Count, ++count)
						);
				}
			}
		}
		
		protected void ScriptUpd(TextWriter writer)
		{
			int count = 0;
			bool first;
			string type;
			bool key;
			foreach(DataTable dt in this.data.Tables)
			{
				// Checked per table while writing, so a keyless table throws after all Add
				// procedures and the Upd procedures of earlier tables are already in the writer.
				if(dt.PrimaryKey.Length < 1)
				{
					throw new ArgumentException("There must be a primary key on each table.");
				}
				
				writer.WriteLine("create procedure sp" + dt.TableName + "Upd");

				first = true;
				// Unlike in the Add procedure, every column, keys included, becomes a parameter,
				// because the keys are needed in the where clause.
				foreach(DataColumn dc in dt.Columns)
				{
					if(!first)
					{
						writer.WriteLine(", ");
					}
					type = SqlDbTypeConverter.GetDbDataType(dc);
					if(type.Equals("varchar"))
					{
						type += dc.MaxLength < 0 ? " (max)" : " (" + dc.MaxLength + ")";
					}
					writer.Write("@{0} {1}", dc.ColumnName, type);
					first = false;
				}
				writer.WriteLine();

				writer.WriteLine("as");

				writer.WriteLine("\tupdate {0} set", dt.TableName);
				first = true;
				foreach(DataColumn dc in dt.Columns)
				{
					key = false;
					foreach(DataColumn pk in dt.PrimaryKey)
					{
						if(dc.ColumnName.Equals(pk.ColumnName))
						{
							key = true;
							break;
						}
					}
					if(!key)
					{
						if(!first)
						{
							writer.WriteLine(", ");
						}
						writer.Write("\t\t{0} = @{1}", dc.ColumnName, dc.ColumnName);
						first = false;
					}
				}
				writer.WriteLine();

				// Two keys Id and Part give where Id = @Id and Part = @Part.
				writer.WriteLine("\t\twhere {0}", string.Join(" and ", Array.ConvertAll(dt.PrimaryKey, pk => pk.ColumnName + " = @" + pk.ColumnName)));
				// Gives the number of updated rows as a result set and as the return code. The count
				// is kept first, since the select sets @@ROWCOUNT to one.
				writer.WriteLine("\tdeclare @RowCount int = @@ROWCOUNT");
				writer.WriteLine("\tselect @RowCount as Count");
				writer.WriteLine("return @RowCount");
				writer.WriteLine("GO");
				writer.WriteLine();
				
				// Raised after the GO for each table, with Total set to the DataSet's table count.
				if(this.OnProgressEvent != null)
				{
					this.OnProgressEvent(
						this, new ProgressArgs(this.data.Tables.Count, ++count)
						);
				}
			}
		}
	}
}
