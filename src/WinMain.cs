/*
 * Shows a small status window while the command-line paths are transferred on a worker thread. The
 * form's constructor builds the label and icon and starts ThreadProc, which loads the
 * configuration and passes each path to UploadOrDownload.Do. The window exits the application once
 * every path succeeds. An exception, or no paths at all, leaves a red message until the user
 * closes the window, which stops the thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Reflection;

namespace MelraNex
{
	class MessageBeep
	{
		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "MessageBeep")]
		public static extern bool Beep(uint uType);

		public const uint Standard		= 0xFFFFFFFF;
		public const uint Asterisk		= 0x00000040;
		public const uint Ok			= 0x00000000;
		public const uint Hand			= 0x00000010;
		public const uint Question		= 0x00000020;
		public const uint Exclamation 	= 0x00000030;
	}

    class WaitForm : Form
    {
		string[] files = null;
		Thread thread = null;
		/// <summary>
		/// Static so the static ShowStatus can reach the one form and its label; a second WaitForm
		/// would replace them.
		/// </summary>
		private static Label l1;
		private static Label l2;
		private static Form f;

        public WaitForm(string[] args) : base() 
        {
			f = this;

			Text = UploadOrDownload.TxtProcessing;
            this.ClientSize = new Size(300, 50);
            this.StartPosition = FormStartPosition.CenterScreen;
			Cursor = Cursors.WaitCursor;
			MinimizeBox = false;
			MaximizeBox = false;

			// Icon
			ResourceManager resManager = new ResourceManager(UploadOrDownload.ResourceName, this.GetType().Assembly);
			// The icon comes from the resource set named by UploadOrDownload.ResourceName; the as
			// cast leaves Icon null if "main" is not an icon.
			this.Icon = (resManager.GetObject("main") as System.Drawing.Icon);

			// Status
			l2 = new Label();
			l2.Left = 0;
			l2.Top = 0;
			l2.Size = new Size(300, 50);
			l2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			l2.Text = "Loading";
			l2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			Controls.Add(l2);

			files = args;
			// Transfers run on a worker thread so the window keeps painting while they are in
			// progress. The handle is made first so that ShowStatus can hand its changes to it.
			CreateHandle();
			thread = new Thread(new ThreadStart(ThreadProc));
			thread.Start();

			this.Closed += new System.EventHandler(this.HandleClosed);

		}

		public void ThreadProc()
		{
			FTP ftp = new FTP();

			int success = 0;
			int error = 0;

			try 
			{
				ftp.LoadConfig();

				foreach (string file in files) 
				{
					if (UploadOrDownload.Do(ftp, file)) 
					{
						success++;
					} 
					else 
					{
						error++;
					}
				}

				// Example: two paths that both return true give success 2 and error 0, so the
				// application exits. With no paths, success stays 0 and the message is shown.
				if (error <= 0) 
				{
					if (success > 0) 
					{
						Application.Exit();
					} 
					else 
					{
						ShowStatus("Parameters missing.", true);
					}
				}
			} 
			catch(Exception e) 
			{
				ShowStatus(e.Message, true);
			}
		}

		public static void ShowFileName(string s) 
		{
			char[] seps = new char[] { '\\', '/' };
			// Example: "c:\web\a.html" shows "a.html"; with no separator the index is -1 and the
			// whole string is shown.
			int i = s.LastIndexOfAny(seps);
			ShowStatus(s.Substring(i + 1), false);
		}

		public static void ShowStatus(string s, bool error) 
		{
			if (l2 == null) return;

			// Called from the worker thread, so the change is handed to the UI thread.
			if (f.InvokeRequired)
			{
				f.BeginInvoke(new Action<string, bool>(ShowStatus), s, error);
				return;
			}

			l2.Text = s;

			if (error) 
			{
				MessageBeep.Beep(MessageBeep.Exclamation);
				l2.BackColor = Color.Red;
				l2.ForeColor = Color.White;
				l2.Font = new Font(l2.Font, l2.Font.Style | FontStyle.Bold);

				if (f != null)
					f.Cursor = Cursors.Default;
			}
		}


		// on close
		public void HandleClosed(object o, EventArgs e)
		{
			l2.Text = "Cancelling transfer";
			if (thread != null)
			{
				// Join waits for the aborted worker to finish before the application exits.
				thread.Abort();
				thread.Join();
			}

			Application.Exit();
		}

    }

    class WinMain 
    {
        public static int Main(string[] args)
        {
			try 
			{
			    Application.EnableVisualStyles();
			    Application.DoEvents();
			    Application.Run(new WaitForm(args));
			} 
			catch (Exception e) 
			{
                // Exceptions from building or running the form on the UI thread end up here; the
                // exit code is always 0.
                MessageBox.Show(e.Message);
			}
			
			return 0;
        }
    }
}
