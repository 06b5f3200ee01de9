using System.IO;

namespace DralaLin.Data.Script
{
	/// <summary>
	/// Base for scriptors. Events raised in derived classes use their own backing delegates, not
	/// this one.
	/// </summary>
	public abstract class AbstractDataScriptor : IDataScriptor
	{
		public abstract void Script(System.IO.TextWriter writer);
		
		private event ProgressHandler OnProgressEvent;
		public event ProgressHandler OnProgress
		{
			add
			{
				// Subscribing and unsubscribing are serialized on the instance lock.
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
	}
}
