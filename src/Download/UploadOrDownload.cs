/*
 * Hands a file path to the FTP object's download and returns its success flag.
 */
namespace MelraNex
{
	public class UploadOrDownload 
	{
		public const string TxtProcessing = "MelraNex - Download";
		public const string ResourceName = "down";

		public static bool Do(FTP ftp, string file) 
		{
			return ftp.Download(file);
		}
	}
}
