namespace Draberia.ProgramUpdater
{
	using System.Collections.Generic;
	using Tamir.SharpSsh;

	/// <summary>
	/// Keeps one SCP connection per device address, so the files of one download share a
	/// connection. User and password are the SSHUser and SSHPassword settings.
	/// </summary>
	internal class SSHConnections
	{
		private Dictionary<string, Scp> mConnections = new Dictionary<string, Scp>();

		/// <summary>
		/// Returns the connection to address, making one when there is none; newConnection tells
		/// which, so a caller attaches its handlers only once.
		/// </summary>
		public Scp GetSSHConnection(string address, out bool newConnection)
		{
			Scp scp;
			newConnection = !mConnections.TryGetValue(address, out scp);

			if (newConnection)
			{
				scp = new Scp(address, Properties.Settings.Default.SSHUser, Properties.Settings.Default.SSHPassword);
				mConnections.Add(address, scp);
			}
			return scp;
		}

		/// <summary>
		/// Closes and forgets the connection to address, if there is one; the next
		/// GetSSHConnection makes a new one.
		/// </summary>
		public void CloseSSHConnection(string address)
		{
			Scp scp;
			if (mConnections.TryGetValue(address, out scp))
			{
				mConnections.Remove(address);
				scp.Close();
			}
		}
	}
}
