/*
 * Models a SQL statement as a StatementType plus a StatementFields list. Each StatementField pairs
 * a name with a value and a Quoted flag. StatementFields is a CollectionBase list that boxes each
 * field into its inner list and unboxes it on read, so every read hands back a copy.
 */
using System;

namespace DralaLin.Data.Script
{
	/// <summary>
	/// A class that represents a T-SQL statement.
	/// </summary>
	public class SQLStatement
	{
		/// <summary>
		/// Field for the StatementType property.
		/// </summary>
		private StatementType statementtype;
		/// <summary>
		/// Field for the Fields property.
		/// </summary>
		private StatementFields fields;
		
		/// <summary>
		/// Gets or sets the statement type for the SQL statement.
		/// </summary>
		public StatementType StatementType
		{
			get
			{
				return this.statementtype;
			}
			set
			{
				this.statementtype = value;
			}
		}

		/// <summary>
		/// Gets or sets the statement fields for the SQL statement.
		/// </summary>
		public StatementFields Fields
		{
			get
			{
				return this.fields;
			}
			set
			{
				this.fields = value;
			}
		}
		
		public override string ToString() 
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// A struct that represents a field value in a sql statement.
	/// </summary>
	public struct StatementField
	{
		/// <summary>
		/// StatementField is a struct, so changing a property on a copy read from a StatementFields
		/// leaves the stored item as it was; assign the whole field back through the indexer
		/// instead.
		/// </summary>
		private string name;
		private object value;
		private bool quoted;
		
		public StatementField(string name, object value, bool quoted)
		{
			this.name = name;
			this.value = value;
			this.quoted = quoted;
		}
		
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		
		public object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}
		
		public bool Quoted
		{
			get
			{
				return this.quoted;
			}
			set
			{
				this.quoted = value;
			}
		}
	}

	/// <summary>
	/// A typed collection of StatementField objects.
	/// </summary>
	[Serializable()]
	public class StatementFields : System.Collections.CollectionBase
	{
		public StatementFields()
		{
		}
		
		/// <summary>
		/// Both copying constructors add the given items one by one, in order; the structs are
		/// copied, while the Value objects they refer to are shared.
		/// </summary>
		public StatementFields(StatementFields value)
		{
			this.AddRange(value);
		}
		
		public StatementFields(StatementField[] value)
		{
			this.AddRange(value);
		}
		
		public StatementField this[int index]
		{
			get
			{
				return ((StatementField)(List[index]));
			}
			set
			{
				List[index] = value;
			}
		}
		
		public int Add(StatementField value)
		{
			// Returns the zero-based index the field was stored at, which equals the Count before
			// the call.
			return List.Add(value);
		}
		
		public void AddRange(StatementField[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				this.Add(value[i]);
			}
		}
		
		public void AddRange(StatementFields value)
		{
			for (int i = 0; i < value.Count; i++)
			{
				this.Add(value[i]);
			}
		}
		
		/// <summary>
		/// Contains, IndexOf and Remove use the struct's default value equality, so a field matches
		/// when Name, Value and Quoted are all equal; Remove drops only the first match and throws
		/// ArgumentException when there is none.
		/// </summary>
		public bool Contains(StatementField value)
		{
			return List.Contains(value);
		}
		
		public void CopyTo(StatementField[] array, int index)
		{
			List.CopyTo(array, index);
		}
		
		public int IndexOf(StatementField value)
		{
			return List.IndexOf(value);
		}
		
		/// <summary>
		/// Index may range from 0 to Count; inserting at Count appends, and any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void Insert(int index, StatementField value)
		{
			List.Insert(index, value);
		}
		
		private StatementFieldEnumerator GetEnumerator()
		{
			return new StatementFieldEnumerator(this);
		}
		
		public void Remove(StatementField value)
		{
			List.Remove(value);
		}
		
		/// <summary>
		/// Wraps the list's own enumerator and unboxes each item to StatementField for the typed
		/// Current.
		/// </summary>
		private class StatementFieldEnumerator : System.Collections.IEnumerator
		{
			private System.Collections.IEnumerator baseEnumerator;
			private System.Collections.IEnumerable temp;
			
			public StatementFieldEnumerator(StatementFields mappings)
			{
				this.temp = mappings;
				this.baseEnumerator = temp.GetEnumerator();
			}
			
			public StatementField Current
			{
				get
				{
					return ((StatementField)(baseEnumerator.Current));
				}
			}
			
			System.Object System.Collections.IEnumerator.Current
			{
				get
				{
					return baseEnumerator.Current;
				}
			}
			
			public bool MoveNext()
			{
				return baseEnumerator.MoveNext();
			}
			
			bool System.Collections.IEnumerator.MoveNext()
			{
				return baseEnumerator.MoveNext();
			}
			
			public void Reset()
			{
				baseEnumerator.Reset();
			}
			
			void System.Collections.IEnumerator.Reset()
			{
				baseEnumerator.Reset();
			}
		}
	}
}
