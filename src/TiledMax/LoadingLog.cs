using System;

namespace TiledMax
{
	/// <summary>
	/// Represents the result of loading a map.
	/// </summary>
	public class LoadingLog
	{
		private bool successful;
		private Exception error;
		
		
		/// <summary>
		/// Indicates whether the loading was successfull or not.
		/// </summary>
		public bool Successful
		{
			get{ return this.successful; }
			set{ this.successful = value; }
		}
		
		
		/// <summary>
		/// Reason why the loading failed.
		/// </summary>
		public Exception Error
		{
			get{ return this.error; }
			set{ this.error = value; }
		}
		

		/// <summary>
		/// Both values are stored as given, with no check that they agree; on success Error is
		/// expected to be null.
		/// </summary>
		public LoadingLog(bool successful, Exception ex)
		{
			this.Successful = successful;
			this.Error = ex;
		}
	}
}
