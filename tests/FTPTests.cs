/*
 * Runs the transfer classes against a real FTP server on loopback. The fixture starts pyftpdlib
 * once for the whole class and shares its root folder. Each test gets its own local folder. Load
 * writes the XML config beside the assembly, makes the remote roots directly on disk and loads an
 * FTP object. Each test then checks the server's folder or the local files after a transfer, or
 * checks the exception or window state after a failure.
 */
namespace MelraNex.Tests
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using System.Windows.Forms;
	using Xunit;

	/// <summary>
	/// Debian's pyftpdlib on a free loopback port, serving a fresh folder, for the whole class.
	/// </summary>
	public class FtpServerFixture : IDisposable
	{
		public readonly string Root = FTPTests.NewDir();
		public readonly int Port;
		private readonly Process server;

		public FtpServerFixture()
		{
			// Binding to port 0 lets the OS pick a free port; the listener is stopped so that
			// pyftpdlib can bind that same port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3",
				"-m pyftpdlib -i 127.0.0.1 -p " + Port + " -u user -P secret -w -d " + Root);
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			server = Process.Start(psi);
			server.BeginErrorReadLine();
			// Polls every 100 ms until the server accepts a connection; after about 100 failed
			// tries the SocketException is rethrown and the fixture fails.
			for (int i = 0; ; i++)
			{
				try { new TcpClient("127.0.0.1", Port).Close(); return; }
				catch (SocketException) { if (i > 100) throw; Thread.Sleep(100); }
			}
		}

		public void Dispose()
		{
			// Kill removes the server process but not Root.
			server.Kill();
		}
	}

	public class FTPTests : IClassFixture<FtpServerFixture>
	{
		private readonly FtpServerFixture server;
		/// <summary>
		/// xUnit builds a new class instance for each test, so every test uploads from a fresh
		/// empty folder.
		/// </summary>
		private readonly string local = NewDir();
		/// <summary>
		/// Tests that expect a refused login set this field before calling Load, because Load
		/// writes it into servers.xml.
		/// </summary>
		private string password = "secret";

		public FTPTests(FtpServerFixture server)
		{
			this.server = server;
		}

		public static string NewDir()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		/// <summary>
		/// Writes servers.xml and sites.xml beside the program, one site per pair of local and
		/// remote root, makes each remote root on the server, and loads them as ThreadProc does.
		/// </summary>
		private FTP Load(params string[] roots)
		{
			string dir = Path.GetDirectoryName(typeof(FTP).Assembly.Location);
			File.WriteAllText(Path.Combine(dir, "servers.xml"), "<servers><server id=\"s\"><host>localhost</host><port>"
				+ server.Port + "</port><username>user</username><password>" + password + "</password></server></servers>");
			string sites = "";
			// Roots come in pairs: a local root at the even index and its remote root after it.
			// The site id is the pair's index, so two pairs give ids "0" and "2".
			for (int i = 0; i < roots.Length; i += 2)
			{
				Directory.CreateDirectory(server.Root + roots[i + 1]);
				sites += "<site id=\"" + i + "\"><server id=\"s\"/><localroot>" + roots[i] + "</localroot><remoteroot>"
					+ roots[i + 1] + "</remoteroot></site>";
			}
			File.WriteAllText(Path.Combine(dir, "sites.xml"), "<sites>" + sites + "</sites>");
			FTP ftp = new FTP();
			ftp.LoadConfig();
			return ftp;
		}

		private static string Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void UploadsOneFile()
		{
			FTP ftp = Load(local, "/one");
			Assert.True(UploadOrDownload.Do(ftp, Write(local + "/a.txt", "alpha")));
			Assert.Equal("alpha", File.ReadAllText(server.Root + "/one/a.txt"));
		}

		[Fact]
		public void UploadsFolderWithSubfolderIntoExistingRemoteFolder()
		{
			FTP ftp = Load(local, "/tree");
			Write(local + "/docs/b.txt", "beta");
			Write(local + "/docs/deep/c.txt", "gamma");
			// Making docs on the server beforehand makes MakeDirectory fail as "already exists",
			// which UploadDir must skip; deep is still created fresh.
			Directory.CreateDirectory(server.Root + "/tree/docs");
			Assert.True(UploadOrDownload.Do(ftp, local + "/docs"));
			Assert.Equal("beta", File.ReadAllText(server.Root + "/tree/docs/b.txt"));
			Assert.Equal("gamma", File.ReadAllText(server.Root + "/tree/docs/deep/c.txt"));
		}

		[Fact]
		public void DownloadReplacesLocalCopy()
		{
			FTP ftp = Load(local, "/down");
			File.WriteAllText(server.Root + "/down/d.txt", "from server");
			// The local copy is longer than the server's so that any leftover tail after the
			// download would fail the comparison.
			Assert.True(ftp.Download(Write(local + "/d.txt", "local copy, longer than the server's")));
			Assert.Equal("from server", File.ReadAllText(local + "/d.txt"));
		}

		[Fact]
		public void ErrorsStopTheTransfer()
		{
			FTP ftp = Load(local, "/err");
			string elsewhere = Write(NewDir() + "/e.txt", "x");
			// The first file lies outside every site root, the second does not exist, and the last
			// path is a folder, which the download refuses.
			Assert.Equal("Could not find matching site.", Assert.Throws<Exception>(() => UploadOrDownload.Do(ftp, elsewhere)).Message);
			Assert.Throws<FileNotFoundException>(() => UploadOrDownload.Do(ftp, local + "/missing.txt"));
			Assert.Equal("Downloading directories is not available yet.", Assert.Throws<Exception>(() => ftp.Download(local)).Message);
		}

		[Fact]
		public void RefusedLoginStopsFolderUpload()
		{
			password = "wrong";
			FTP ftp = Load(local, "/login");
			Write(local + "/docs/f.txt", "x");
			WebException e = Assert.Throws<WebException>(() => UploadOrDownload.Do(ftp, local + "/docs"));
			// Status 530 from the server is raised as a WebException, and the folder upload stops
			// instead of carrying on.
			Assert.Equal(FtpStatusCode.NotLoggedIn, ((FtpWebResponse)e.Response).StatusCode);
		}

		/// <summary>
		/// The window as WinMain starts it; the worker's error must reach the label through the UI
		/// thread, which the cross-thread check enforces.
		/// </summary>
		[Fact]
		public void WindowShowsRefusedLoginInRed()
		{
			password = "wrong";
			Load(local, "/window");
			// With this check on, a worker thread that touches the label directly throws, so the
			// red label proves the error went through the UI thread.
			Control.CheckForIllegalCrossThreadCalls = true;
			WaitForm form = new WaitForm(new string[] { Write(local + "/w.txt", "x") });
			form.Show();
			Control status = form.Controls[0];
			// Pumps window messages for up to 200 × 50 ms, about 10 seconds, while the worker
			// runs.
			for (int i = 0; i < 200 && status.BackColor != Color.Red; i++)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			Assert.Equal(Color.Red, status.BackColor);
			Assert.Contains("530", status.Text);
			form.Close();
		}

		[Fact]
		public void SiteRootWithCapitalsMatches()
		{
			// The capital letter in the root checks that site matching and the path cut in Request
			// still line up.
			string web = local + "/Web";
			FTP ftp = Load(web, "/caps");
			Assert.True(UploadOrDownload.Do(ftp, Write(web + "/Page.txt", "caps")));
			Assert.Equal("caps", File.ReadAllText(server.Root + "/caps/Page.txt"));
		}

		[Fact]
		public void LongestMatchingSiteRootWins()
		{
			// Both roots contain the file; it must go to the inner site as "/inner/p.txt" and not
			// to the outer one as "/outer/blog/p.txt".
			FTP ftp = Load(local + "/web/blog", "/inner", local + "/web", "/outer");
			Assert.True(UploadOrDownload.Do(ftp, Write(local + "/web/blog/p.txt", "post")));
			Assert.True(File.Exists(server.Root + "/inner/p.txt"));
			Assert.False(File.Exists(server.Root + "/outer/blog/p.txt"));
		}
	}
}
