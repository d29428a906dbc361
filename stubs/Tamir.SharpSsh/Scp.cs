// Stand-in for the SSH library the code names (namespace Tamir.SharpSsh), written from its callers in
// ProgramUpdater: it does its work with the NuGet package SSH.NET (Renci.SshNet's ScpClient).
namespace Tamir.SharpSsh
{
	using System;
	using System.IO;
	using Renci.SshNet;

	/// <summary>
	/// Reports how far a transfer has got: transferredBytes is the count sent since the last report.
	/// </summary>
	public delegate void FileTransferEvent(object tag, string src, string dst, int transferredBytes, int totalBytes, string message);

	/// <summary>
	/// Reports a transfer that failed.
	/// </summary>
	public delegate void IoExceptionEvent(object tag);

	/// <summary>
	/// Copies a file to a host over SCP, on a thread of its own (TheadProc).
	/// </summary>
	public class Scp
	{
		/// <summary>
		/// Called with DownLoadInfo when TheadProc ends, whether the transfer worked or not.
		/// </summary>
		public delegate void ThreadEndDelegate(object data);

		/// <summary>
		/// Raised as the upload goes on.
		/// </summary>
		public event FileTransferEvent OnTransferProgress;

		/// <summary>
		/// Raised when the upload fails, before the ThreadEndDelegate is called.
		/// </summary>
		public event IoExceptionEvent OnTransferIoException;

		private ScpClient mClient;

		// Bytes of the current upload already reported, so each report gives only the new ones.
		private long mUploaded;

		/// <summary>
		/// Passed back as the tag of OnTransferProgress and OnTransferIoException.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Passed to the ThreadEndDelegate when TheadProc ends.
		/// </summary>
		public object DownLoadInfo { get; set; }

		/// <summary>
		/// The local file to upload.
		/// </summary>
		public string Source { get; set; }

		/// <summary>
		/// The remote path the file is written to.
		/// </summary>
		public string Destination { get; set; }

		/// <summary>
		/// A connection to host (SSH port 22) that logs in with user and password when first used.
		/// </summary>
		public Scp(string host, string user, string password)
		{
			mClient = new ScpClient(host, user, password);
			mClient.Uploading += OnUploading;
		}

		private void OnUploading(object sender, Renci.SshNet.Common.ScpUploadEventArgs e)
		{
			int sent = (int)(e.Uploaded - mUploaded);
			mUploaded = e.Uploaded;
			if (OnTransferProgress != null)
			{
				OnTransferProgress(Tag, Source, Destination, sent, (int)e.Size, e.Filename);
			}
		}

		/// <summary>
		/// Thread body: connects when needed, uploads Source to Destination, raises
		/// OnTransferIoException on a failure, and always ends by calling threadEnd (a
		/// ThreadEndDelegate) with DownLoadInfo.
		/// </summary>
		public void TheadProc(object threadEnd)
		{
			try
			{
				if (!mClient.IsConnected)
				{
					mClient.Connect();
				}
				mUploaded = 0;
				mClient.Upload(new FileInfo(Source), Destination);
			}
			catch (Exception e)
			{
				Console.WriteLine("SCP {0} -> {1} failed: {2}", Source, Destination, e.Message);
				if (OnTransferIoException != null)
				{
					OnTransferIoException(Tag);
				}
			}
			((ThreadEndDelegate)threadEnd)(DownLoadInfo);
		}

		/// <summary>
		/// Ends the connection and frees it.
		/// </summary>
		public void Close()
		{
			mClient.Dispose();
		}
	}
}
