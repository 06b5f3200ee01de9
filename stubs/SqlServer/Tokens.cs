// Part of the SQL Server stand-in: the TDS tokens it writes and the request values it reads
// (MS-TDS; all numbers little-endian).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	/// <summary>
	/// A result column: its TDS type, its size (bytes of a fixed type, maximum bytes of a variable
	/// one, 0xFFFF for a (max) one), precision and scale of a decimal, and what browse mode tells of it.
	/// </summary>
	internal class Column
	{
		public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimN = 0x6F, NVarChar = 0xE7, VarBinary = 0xA5, NumericN = 0x6C, GuidType = 0x24;
		public const int Max = 0xFFFF;
		public string Name;
		public byte Type;
		public int Size;
		public byte Precision;
		public byte Scale;
		public bool Nullable = true;
		public bool Identity;
		public bool Key;
		public int Table;

		/// <summary>
		/// Takes the type from the declared SQL type, or from a value where nothing is declared.
		/// </summary>
		public void SetType(string declared, object sample)
		{
			Match m = Regex.Match(declared ?? "", @"^(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+))?)?");
			int length = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
			this.Scale = m.Groups[3].Success ? byte.Parse(m.Groups[3].Value) : (byte)0;
			string name = declared != null ? m.Groups[1].Value.ToLowerInvariant()
				: sample is long ? "bigint" : sample is double ? "float" : sample is byte[] ? "varbinary" : "nvarchar";
			switch(name)
			{
				case "int": case "integer": this.Type = IntN; this.Size = 4; break;
				case "bigint": this.Type = IntN; this.Size = 8; break;
				case "smallint": this.Type = IntN; this.Size = 2; break;
				case "tinyint": this.Type = IntN; this.Size = 1; break;
				case "bit": this.Type = BitN; this.Size = 1; break;
				case "float": case "double": this.Type = FltN; this.Size = 8; break;
				case "real": this.Type = FltN; this.Size = 4; break;
				case "numeric": case "decimal": this.Type = NumericN; this.Size = 17; this.Precision = (byte)(length > 0 ? length : 18); break;
				// The client reads money as a decimal of scale 4.
				case "money": this.Type = NumericN; this.Size = 17; this.Precision = 19; this.Scale = 4; break;
				case "uniqueidentifier": this.Type = GuidType; this.Size = 16; break;
				case "datetime": case "smalldatetime": case "date": this.Type = DateTimN; this.Size = 8; break;
				case "image": case "blob": this.Type = VarBinary; this.Size = Max; break;
				case "binary": case "varbinary": this.Type = VarBinary; this.Size = length > 0 ? Math.Min(length, 8000) : 8000; break;
				case "text": case "ntext": this.Type = NVarChar; this.Size = Max; break;
				default: this.Type = NVarChar; this.Size = length > 0 ? Math.Min(length * 2, 8000) : 8000; break;
			}
		}
	}

	/// <summary>
	/// Writes a token stream.
	/// </summary>
	internal class Tokens
	{
		public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private readonly MemoryStream data = new MemoryStream();
		private readonly BinaryWriter w;

		public Tokens()
		{
			this.w = new BinaryWriter(this.data);
		}

		public byte[] ToArray()
		{
			return this.data.ToArray();
		}

		public void Bytes(params byte[] bytes)
		{
			this.w.Write(bytes);
		}

		public void BVarChar(string s)
		{
			this.w.Write((byte)s.Length);
			this.w.Write(Encoding.Unicode.GetBytes(s));
		}

		public void UsVarChar(string s)
		{
			this.w.Write((ushort)s.Length);
			this.w.Write(Encoding.Unicode.GetBytes(s));
		}

		/// <summary>
		/// A token whose body starts with its length in two bytes.
		/// </summary>
		public void Token(byte token, Action<Tokens> body)
		{
			Tokens t = new Tokens();
			body(t);
			this.w.Write(token);
			this.w.Write((ushort)t.data.Length);
			this.w.Write(t.ToArray());
		}

		public void PreLogin()
		{
			// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data.
			this.Bytes(0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
				16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00);
		}

		public void Login(string database)
		{
			this.Token(0xE3, t => { t.Bytes(1); t.BVarChar(database); t.BVarChar(""); });
			this.Token(0xE3, t => { t.Bytes(7, 5); t.Bytes(Collation); t.Bytes(0); });
			this.Token(0xAD, t => { t.Bytes(1, 0x74, 0, 0, 4); t.BVarChar("SQL Server stand-in"); t.Bytes(16, 0, 0, 0); });
			this.DoneToken(Done, 0, 0, 0);
		}

		/// <summary>
		/// ENVCHANGE of a transaction: begin (8) gives the descriptor as the new value, commit (9) and
		/// rollback (10) as the old one.
		/// </summary>
		public void Transaction(byte type, byte[] descriptor)
		{
			this.Token(0xE3, t =>
			{
				t.Bytes(type);
				t.Bytes(type == 8 ? descriptor : new byte[] { 0 });
				t.Bytes(type == 8 ? new byte[] { 0 } : descriptor);
			});
		}

		public void DoneToken(byte token, ushort status, ushort command, long count)
		{
			this.w.Write(token);
			this.w.Write(status);
			this.w.Write(command);
			this.w.Write(count);
		}

		public void Error(string message)
		{
			this.Token(0xAA, t =>
			{
				t.w.Write(50000);
				t.Bytes(1, 16);
				t.UsVarChar(message);
				t.BVarChar("stand-in");
				t.BVarChar("");
				t.w.Write(1);
			});
		}

		public void ReturnStatus(int status)
		{
			this.w.Write((byte)0x79);
			this.w.Write(status);
		}

		public void ColMetadata(Column[] columns)
		{
			this.w.Write((byte)0x81);
			this.w.Write((ushort)columns.Length);
			foreach(Column c in columns)
			{
				this.w.Write(0);
				this.w.Write((ushort)((c.Nullable ? 0x01 : 0) | (c.Table > 0 ? 0x08 : 0) | (c.Identity ? 0x10 : 0)));
				this.w.Write(c.Type);
				if(c.Type == Column.NVarChar || c.Type == Column.VarBinary)
				{
					this.w.Write((ushort)c.Size);
				}
				else
				{
					this.w.Write((byte)c.Size);
				}
				if(c.Type == Column.NumericN)
				{
					this.Bytes(c.Precision, c.Scale);
				}
				if(c.Type == Column.NVarChar)
				{
					this.Bytes(Collation);
				}
				this.BVarChar(c.Name);
			}
		}

		/// <summary>
		/// TABNAME and COLINFO, which tell the client each column's table and key.
		/// </summary>
		public void Browse(List<string> tables, Column[] columns)
		{
			this.Token(0xA4, t => tables.ForEach(table => { t.Bytes(1); t.UsVarChar(table); }));
			this.Token(0xA5, t =>
			{
				for(int i = 0; i < columns.Length; i++)
				{
					t.Bytes((byte)(i + 1), (byte)columns[i].Table, (byte)((columns[i].Key ? 0x08 : 0) | (columns[i].Table == 0 ? 0x04 : 0)));
				}
			});
		}

		public void Row(Column[] columns, object[] values)
		{
			this.w.Write((byte)0xD1);
			for(int i = 0; i < columns.Length; i++)
			{
				Column c = columns[i];
				object v = values[i];
				bool variable = c.Type == Column.NVarChar || c.Type == Column.VarBinary;
				if(v is DBNull)
				{
					this.Bytes(c.Size == Column.Max ? BitConverter.GetBytes(ulong.MaxValue) : variable ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
					continue;
				}
				byte[] bytes;
				switch(c.Type)
				{
					case Column.IntN:
						bytes = BitConverter.GetBytes(Convert.ToInt64(v, CultureInfo.InvariantCulture));
						Array.Resize(ref bytes, c.Size);
						break;
					case Column.BitN:
						bytes = new byte[] { (byte)(Convert.ToBoolean(v, CultureInfo.InvariantCulture) ? 1 : 0) };
						break;
					case Column.FltN:
						double f = Convert.ToDouble(v, CultureInfo.InvariantCulture);
						bytes = c.Size == 4 ? BitConverter.GetBytes((float)f) : BitConverter.GetBytes(f);
						break;
					case Column.NumericN:
						// The sign (1 = positive), then the value times ten to the scale in 16 bytes.
						int[] bits = decimal.GetBits(Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * (decimal)Math.Pow(10, c.Scale)));
						bytes = new byte[17];
						bytes[0] = (byte)(bits[3] < 0 ? 0 : 1);
						Buffer.BlockCopy(bits, 0, bytes, 1, 12);
						break;
					case Column.GuidType:
						bytes = v as byte[] ?? System.Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture)).ToByteArray();
						break;
					case Column.DateTimN:
						DateTime d = Convert.ToDateTime(v, CultureInfo.InvariantCulture);
						bytes = new byte[8];
						BitConverter.GetBytes((d.Date - new DateTime(1900, 1, 1)).Days).CopyTo(bytes, 0);
						BitConverter.GetBytes((uint)(d.TimeOfDay.TotalMilliseconds * 0.3 + 0.5)).CopyTo(bytes, 4);
						break;
					case Column.NVarChar:
						bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
						break;
					default:
						bytes = v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
						break;
				}
				if(c.Size == Column.Max)
				{
					// PLP: the total length, one chunk with its length, and a chunk of length zero.
					this.w.Write((ulong)bytes.Length);
					if(bytes.Length > 0)
					{
						this.w.Write(bytes.Length);
						this.w.Write(bytes);
					}
					this.w.Write(0);
					continue;
				}
				if(variable)
				{
					this.w.Write((ushort)bytes.Length);
				}
				else if(c.Nullable || c.Type == Column.NumericN || c.Type == Column.GuidType)
				{
					// The client reads a column that is not nullable in its fixed-length type, where
					// there is one.
					this.w.Write((byte)bytes.Length);
				}
				this.w.Write(bytes);
			}
		}
	}

	/// <summary>
	/// Reads the parts of a request.
	/// </summary>
	internal class Request
	{
		private readonly BinaryReader r;

		public Request(byte[] message)
		{
			this.r = new BinaryReader(new MemoryStream(message));
			// ALL_HEADERS: its first four bytes are its length.
			this.r.BaseStream.Position = this.r.ReadInt32();
		}

		public bool End
		{
			get
			{
				return this.r.BaseStream.Position >= this.r.BaseStream.Length;
			}
		}

		public byte Byte()
		{
			return this.r.ReadByte();
		}

		public ushort UInt16()
		{
			return this.r.ReadUInt16();
		}

		public string Text(int chars)
		{
			return Encoding.Unicode.GetString(this.r.ReadBytes(chars * 2));
		}

		/// <summary>
		/// A parameter value: TYPE_INFO, then the value in that type.
		/// </summary>
		public object Value()
		{
			byte type = this.r.ReadByte();
			if(type == Column.NVarChar || type == Column.VarBinary)
			{
				ushort max = this.r.ReadUInt16();
				if(type == Column.NVarChar)
				{
					this.r.ReadBytes(5);
				}
				byte[] data = max == 0xFFFF ? this.Plp() : this.VarBytes();
				if(data == null)
				{
					return DBNull.Value;
				}
				return type == Column.NVarChar ? (object)Encoding.Unicode.GetString(data) : data;
			}
			this.r.ReadByte();
			byte scale = 0;
			if(type == Column.NumericN)
			{
				this.r.ReadByte();
				scale = this.r.ReadByte();
			}
			int length = this.r.ReadByte();
			byte[] b = this.r.ReadBytes(length);
			if(length == 0)
			{
				return DBNull.Value;
			}
			switch(type)
			{
				case Column.IntN:
					return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
				case Column.BitN:
					return b[0] != 0;
				case Column.FltN:
					return length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
				case Column.DateTimN:
					return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
				case Column.GuidType:
					return new Guid(b);
				case Column.NumericN:
					// The sign (1 = positive), then the value times ten to the scale (up to 12 bytes here).
					int[] bits = new int[3];
					Buffer.BlockCopy(b, 1, bits, 0, Math.Min(length - 1, 12));
					return new decimal(bits[0], bits[1], bits[2], b[0] == 0, scale);
				default:
					throw new NotSupportedException("The stand-in takes no parameter of type 0x" + type.ToString("X2") + ".");
			}
		}

		private byte[] VarBytes()
		{
			ushort length = this.r.ReadUInt16();
			return length == 0xFFFF ? null : this.r.ReadBytes(length);
		}

		/// <summary>
		/// A (max) value: its total length, then chunks up to one of length zero.
		/// </summary>
		private byte[] Plp()
		{
			if(this.r.ReadUInt64() == ulong.MaxValue)
			{
				return null;
			}
			MemoryStream value = new MemoryStream();
			for(uint chunk = this.r.ReadUInt32(); chunk > 0; chunk = this.r.ReadUInt32())
			{
				value.Write(this.r.ReadBytes((int)chunk));
			}
			return value.ToArray();
		}
	}
}
