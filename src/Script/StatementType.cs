namespace DralaLin.Data.Script
{
	/// <summary>
	/// StatementType specifies the type of insertion command will be used to script.
	/// </summary>
	public enum StatementType
	{
		Select = 0,
		Insert = 1,
		Update = 2,
		Delete = 3
	}
}
