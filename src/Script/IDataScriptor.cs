using System.IO;

namespace DralaLin.Data.Script
{
	/// <summary>
	/// Raised while scripting so callers can report progress.
	/// </summary>
	public delegate void ProgressHandler(object sender, ProgressArgs e);

	/// <summary>
	/// IDataScriptor defines methods for scripting data from a database to its ASCII rpresenation, for transfer and reuse.
	/// </summary>
	public interface IDataScriptor
	{
		event ProgressHandler OnProgress;
		void Script(System.IO.TextWriter writer);
	}
}
