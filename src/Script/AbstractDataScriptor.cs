using System.IO;

namespace DralaLin.Data.Script
{
	/// <summary>
	/// Base for scriptors. A derived class that raises progress overrides OnProgress with its own
	/// backing delegate.
	/// </summary>
	public abstract class AbstractDataScriptor : IDataScriptor
	{
		public abstract void Script(System.IO.TextWriter writer);
		
		private event ProgressHandler OnProgressEvent;
		public virtual event ProgressHandler OnProgress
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
