namespace TFTPClient
{
	/// <summary>
	/// Result codes for callbacks indicating the overall result of a transfer.
	/// </summary>
	public enum Result {
		/// <summary>
		/// Successful transfer.
		/// </summary>
		Success,

		/// <summary>
		/// The transfer was cancelled by the user.  Indicated by event handlers.
		/// </summary>
		Cancelled, 

		/// <summary>
		/// Connection to the server failed.
		/// </summary>
		ConnectFailed, 

		/// <summary>
		/// Some other error has occured.
		/// </summary>
		Error };
}
