/*
 * Binds the window title, icon resource and per-path action to uploading.
 */
namespace MelraNex
{
	public class UploadOrDownload 
	{
		public const string TxtProcessing = "MelraNex - Upload";
		public const string ResourceName = "up";

		public static bool Do(FTP ftp, string file) 
		{
			return ftp.Upload(file);
		}
	}
}
