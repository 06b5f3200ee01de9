/*
 * Maps a DataColumn's .NET type to a SQL Server type name; GetDbType is the interface form of the
 * static GetDbDataType.
 */
using System;
using System.Data;

namespace DralaLin.Data.Script
{
	public class SqlDbTypeConverter : IDbTypeConverter
	{
		public string GetDbType(DataColumn col)
		{
			return SqlDbTypeConverter.GetDbDataType(col);
		}

		public static string GetDbDataType(DataColumn col)
		{
			if(col.DataType == typeof(string))
			{
				// Strings longer than 256 become text; anything up to 256, including an unset
				// MaxLength of -1, becomes bare varchar, which SqlProcedureScriptor then sizes.
				if(col.MaxLength > 256)
				{
					return "text";
				}
				return "varchar";
			}
			else if(col.DataType == typeof(int))
			{
				return "int";
			}
			else if(col.DataType == typeof(long))
			{
				return "bigint";
			}
			else if(col.DataType == typeof(byte[]))
			{
				return "varbinary (max)";
			}
			else if(col.DataType == typeof(bool))
			{
				return "bit";
			}
			else if(col.DataType == typeof(DateTime))
			{
				return "datetime";
			}
			else if(col.DataType == typeof(double))
			{
				return "float";
			}
			else if(col.DataType == typeof(decimal))
			{
				return "numeric";
			}
			else if(col.DataType == typeof(float))
			{
				return "real";
			}
			else if(col.DataType == typeof(DateTime))
			{
				return "smalldatetime";
			}
			else if(col.DataType == typeof(short))
			{
				return "smallint";
			}
			else if(col.DataType == typeof(object))
			{
				return "sql_variant";
			}
			else if(col.DataType == typeof(Guid))
			{
				return "uniqueidentifier";
			}
			else
			{
				// Any type not listed, such as char or byte, falls through to binary.
				return "binary";
			}
		}
	}
}
