/*
 * Moves files between a local folder and the matching folder on one FTP server. Request builds
 * each FtpWebRequest: it finds the server by the site's Server key in the shared servers table,
 * and it turns the path below LocalRoot into the remote URL. Upload streams one file to the
 * server. UploadDir makes the remote folder first, then sends its files, then recurses into its
 * subfolders. Download overwrites the local file with the server's copy. Every failure surfaces as
 * an exception to the caller.
 */
namespace MelraNex
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;

	/// <summary>
	/// A local folder mapped to a folder on one server. A file's remote path is RemoteRoot followed
	/// by its path below LocalRoot, separators turned to '/'.
	/// </summary>
	public class FTPSite
	{
		public string Id;
		public string Server;
		public string LocalRoot;
		public string RemoteRoot;

		public void Upload(FileInfo fi, Hashtable servers)
		{
			WaitForm.ShowFileName(fi.FullName);
			FtpWebRequest request = Request(fi.FullName, servers, WebRequestMethods.Ftp.UploadFile);
			using (Stream remote = request.GetRequestStream())
			using (FileStream local = fi.OpenRead())
			{
				local.CopyTo(remote);
			}
			// Reading the response after the stream is closed makes the transfer finish, and any
			// final server error shows up here as a WebException.
			request.GetResponse().Close();
		}

		public void UploadDir(DirectoryInfo di, Hashtable servers)
		{
			try
			{
				Request(di.FullName, servers, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
			}
			catch (WebException e)
			{
				// The server refuses to make a folder that already exists; any other failure stops.
				FtpWebResponse response = e.Response as FtpWebResponse;
				if (response == null || response.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable) throw;
			}

			foreach (FileInfo fi in di.GetFiles()) Upload(fi, servers);
			// Each folder is made on the server before its contents, so files and subfolders
			// always have a remote parent to land in.
			foreach (DirectoryInfo sub in di.GetDirectories()) UploadDir(sub, servers);
		}

		public void Download(FileInfo fi, Hashtable servers)
		{
			WaitForm.ShowFileName(fi.FullName);
			using (WebResponse response = Request(fi.FullName, servers, WebRequestMethods.Ftp.DownloadFile).GetResponse())
			using (Stream remote = response.GetResponseStream())
			using (FileStream local = fi.Create())
			{
				remote.CopyTo(local);
			}
		}

		public void DownloadDir(DirectoryInfo di, Hashtable servers)
		{
			throw new Exception("Downloading directories is not available yet.");
		}

		private FtpWebRequest Request(string localPath, Hashtable servers, string method)
		{
			FTPServer server = (FTPServer)servers[Server];
			if (server == null) throw new Exception("Could not find server " + Server + " of site " + Id + ".");

			// The localPath must start with LocalRoot. For example, LocalRoot "C:\site",
			// RemoteRoot "/tree" and localPath "C:\site\docs\b.txt" give "/tree/docs/b.txt".
			string remotePath = RemoteRoot + localPath.Substring(LocalRoot.Length).Replace('\\', '/');
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + server.Host + ":" + server.Port + remotePath);
			request.Method = method;
			request.Credentials = new NetworkCredential(server.Username, server.Password);
			// Passive mode is used unless ConnectMode is "active" in any letter case, so a null or
			// unknown value also means passive; binary mode likewise holds unless TransferType is
			// "ascii".
			request.UsePassive = !"active".Equals(server.ConnectMode, StringComparison.OrdinalIgnoreCase);
			request.UseBinary = !"ascii".Equals(server.TransferType, StringComparison.OrdinalIgnoreCase);
			return request;
		}
	}
}
