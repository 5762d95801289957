using System;

namespace Talverio.Api
{
	/// <summary>
	/// Progress payload with byte counts. Total may change mid-transfer, so Transferred is not
	/// guaranteed to be less than or equal to Total.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Number of bytes transferred
		/// </summary>
		/// <value>The transferred bytes.</value>
		public uint Transferred {
			get;
			private set;
		}

		/// <summary>
		/// Expected number of bytes transferred. May change in progress.
		/// </summary>
		/// <value>The number of expected bytes.</value>
		public uint Total {
			get;
			private set;
		}

		public ProgressEventArgs (uint transferred, uint total)
		{
			this.Transferred = transferred;
			this.Total = total;
		}
	}
}
