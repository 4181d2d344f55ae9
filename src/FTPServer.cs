namespace MelraNex
{
	/// <summary>
	/// One server from servers.xml, keyed by Id in the servers table that sites name.
	/// </summary>
	public class FTPServer
	{
		public string Id;
		public string Host;
		public string Port;
		public string Username;
		public string Password;
		public string ConnectMode;
		public string TransferType;
	}
}
