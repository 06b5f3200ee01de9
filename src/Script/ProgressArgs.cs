/*
 * Reports Completed items out of Total, for example tables scripted so far.
 */
using System;

namespace DralaLin.Data.Script
{
	public class ProgressArgs : EventArgs
	{
		public readonly int Total;
		public readonly int Completed;
		
		public ProgressArgs(int total, int complete)
		{
			this.Total = total;
			this.Completed = complete;
		}
	}
}
