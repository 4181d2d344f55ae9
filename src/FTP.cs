/*
 * Matches local files and folders to configured FTP sites and hands each transfer to the chosen
 * site. LoadConfig reads servers.xml and then sites.xml into two Hashtables keyed by id. Upload
 * and Download lower-case the full path, pick the site whose LocalRoot is the longest prefix of
 * it, and pass that site the FileInfo or DirectoryInfo with the whole server table. LoadConfig has
 * to run first: with empty tables no site matches and both methods throw.
 */
namespace MelraNex
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.IO;
	using System.Xml;
	
	public class FTP
	{
		/// <summary>
		/// Server entries keyed by the ID attribute of each SERVER element. The table is passed as
		/// a whole to every site transfer call.
		/// </summary>
		private Hashtable ftpServers = new Hashtable();
		private Hashtable ftpSites = new Hashtable();
	
		public bool Upload(string file)
		{
			FileInfo fi = null;
			DirectoryInfo di = null;
			// File.GetAttributes throws for a path that does not exist, so a missing path fails
			// here before any site is looked up.
			bool isDir = ((File.GetAttributes(file) & FileAttributes.Directory)==FileAttributes.Directory);

			if (isDir) {
				di = new DirectoryInfo(file);
				file = di.FullName.ToLower();
			} else {
				fi = new FileInfo(file);
				file = fi.FullName.ToLower();
			}

			FTPSite site = null;

			// Example: with roots "c:\web" and "c:\web\blog", the path "c:\web\blog\a.html"
			// matches both, and the second is kept.
			foreach (FTPSite siteCurr in ftpSites.Values)
			{
				// Prefix test on the lowercased full path against LocalRoot, which LoadConfig
				// stores in lower case. When several roots match, the longest wins.
				if (siteCurr.LocalRoot == file.Substring(0, Math.Min(file.Length, siteCurr.LocalRoot.Length))
					&& (site == null || siteCurr.LocalRoot.Length > site.LocalRoot.Length))
				{
					site = siteCurr;
				}
			}

			// Reached when no LocalRoot is a prefix of the path, which includes the case where
			// LoadConfig was never called.
			if(site == null) throw new Exception("Could not find matching site.");

			if (isDir) {
				site.UploadDir(di, ftpServers);
			} else {
				site.Upload(fi, ftpServers);
			}
			// Failures surface only as exceptions; true is returned whenever the site call returns
			// normally.
			return true;

		}


		public bool Download(string file)
		{
			FileInfo fi = null;
			DirectoryInfo di = null;
			bool isDir = ((File.GetAttributes(file) & FileAttributes.Directory)==FileAttributes.Directory);

			if (isDir) {
				// Only single files can be downloaded; a folder path is rejected before any site
				// is searched.
				throw new Exception("Downloading directories is not available yet.");
			} else {
				fi = new FileInfo(file);
				file = fi.FullName.ToLower();
			}

			FTPSite site = null;

			foreach (FTPSite siteCurr in ftpSites.Values)
			{
				if (siteCurr.LocalRoot == file.Substring(0, Math.Min(file.Length, siteCurr.LocalRoot.Length))
					&& (site == null || siteCurr.LocalRoot.Length > site.LocalRoot.Length))
				{
					site = siteCurr;
				}
			}

			if(site == null) throw new Exception("Could not find matching site.");

			if (isDir) {
				site.DownloadDir(di, ftpServers);
			} else {
				site.Download(fi, ftpServers);
			}
			return true;
		}


		public bool LoadConfig()
		{
			string strRead;

			// Both XML files are looked up next to the running assembly, not in the working
			// directory.
			FileInfo exeInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
			XmlTextReader textReader = new XmlTextReader(exeInfo.DirectoryName + @"\servers.xml");
			try
			{
				textReader.XmlResolver = null;
				FTPServer server = new FTPServer();
			 
				// strRead holds the upper-cased name of the element just opened, so each Text node
				// is routed by its enclosing tag. An end tag clears it, so text outside a known
				// leaf element is ignored.
				strRead = "";
			 
				while (textReader.Read())
				{    
					switch (textReader.NodeType)
					{
						case(XmlNodeType.Element): 
							switch (textReader.Name.ToUpper())
							{
								case "SERVER":
									// Each SERVER element starts a new object, filled by the leaf
									// elements that follow until its end tag.
									server = new FTPServer();
								
									// Search attributes 
									for (int counter = 0; counter < textReader.AttributeCount; counter++)
									{
										textReader.MoveToAttribute(counter);
										switch(textReader.Name.ToUpper())
										{
											case "ID":
												server.Id = textReader.Value;
												break;
										}
									}
									break;
							}

							strRead = textReader.Name.ToUpper();   
							break;      
						case(XmlNodeType.EndElement): 
							switch (textReader.Name.ToUpper())
							{
								case "SERVER":
									// The server is stored only when its end tag is read, keyed by
									// the id taken from its ID attribute.
									ftpServers.Add(server.Id, server);
									break;
							}

							strRead = "";   
							break;          
						case (XmlNodeType.Text): 
							switch (strRead.ToUpper())
							{
								case "HOST":
								// HOST and ADDRESS are interchangeable; when both appear, the one
								// read later wins.
								case "ADDRESS":
									server.Host = textReader.Value;
									break;
								case "PORT":
									server.Port = textReader.Value;
									break;
								case "USERNAME":
									server.Username = textReader.Value;
									break;
								case "PASSWORD":
									server.Password = textReader.Value;
									break;
								case "CONNECTMODE":
									server.ConnectMode = textReader.Value;
									break;
								case "TRANSFERMODE":
									server.TransferType = textReader.Value;
									break;
							}         
							break;
					}
				}
				textReader.Close();


				textReader = new XmlTextReader(exeInfo.DirectoryName + @"\sites.xml");
				textReader.XmlResolver = null;
				FTPSite site = new FTPSite();
			 
				strRead = "";
			 
				while (textReader.Read())
				{    
					switch (textReader.NodeType)
					{
						case(XmlNodeType.Element): 
							switch (textReader.Name.ToUpper())
							{
								case "SITE":
									site = new FTPSite();

									// Search attributes 
									for (int counter = 0; counter < textReader.AttributeCount; counter++)
									{
										textReader.MoveToAttribute(counter);
										switch(textReader.Name.ToUpper())
										{
											case "ID":
												site.Id = textReader.Value;
												break;
										}
									}
									break;

								// A SERVER element inside a site links that site, by id, to an
								// entry of the server table.
								case "SERVER":
									// Search attributes 
									for (int counter = 0; counter < textReader.AttributeCount; counter++)
									{
										textReader.MoveToAttribute(counter);
										switch(textReader.Name.ToUpper())
										{
											case "ID":
												site.Server = textReader.Value;
												break;
										}
									}
									break;
							}
							strRead = textReader.Name.ToUpper();   
							break;      
						case(XmlNodeType.EndElement): 
							switch (textReader.Name.ToUpper())
							{
								case "SITE":
									ftpSites.Add(site.Id, site);
									break;
							}

							strRead = "";   
							break;          
						case (XmlNodeType.Text): 
							switch (strRead.ToUpper())
							{
								case "LOCALROOT":
									// Lower-cased here because Upload and Download compare it
									// against the lower-cased full path.
									site.LocalRoot = textReader.Value.ToLower();
									break;
								case "REMOTEROOT":
									site.RemoteRoot = textReader.Value;
									break;
							}         
							break;
					}
				}
				textReader.Close();
				return true;
			}
			finally
			{
				// Closes whichever reader is open, also when a duplicate or missing id ends the load.
				textReader.Close();
			}
		}


		public bool SaveConfig()
		{
			return false;
		}
	}
}
