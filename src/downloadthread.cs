/*
 * Takes URLs from the shared dispatcher until it returns null, saving each under its decoded last
 * path segment in the current directory.
 */
using System;
using System.Net;
using System.IO;

namespace Download {
class DownloadThread {

	private DownloadDispatcher dd;
	
	public DownloadThread(DownloadDispatcher dd) {
		this.dd = dd;
	}


	public void Run() {
		String url;
		while((url = dd.Next()) != null) {
			
			String filename = Util.UrlDecode(url.Substring(url.LastIndexOf("/")+1));

			String baseDir = Path.GetFullPath(".");
			if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				baseDir += Path.DirectorySeparatorChar;
			}
			// Rejects names that decode to something like "../x" and escape the current directory,
			// and URLs ending in "/", whose empty name resolves to the directory itself.
			String target = Path.GetFullPath(Path.Combine(baseDir, filename));
			if(!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || target.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				Console.WriteLine("Ignoring " + url);
				continue;
			}

			WebRequest wr = WebRequest.Create(url);
			WebResponse response;
			try {
				response = wr.GetResponse();
			}
			catch(WebException e) {
				Console.WriteLine("Failed " + url + ": " + e.Message);
				Environment.ExitCode = 1;
				continue;
			}
			Stream from = new BufferedStream(response.GetResponseStream(), 16 * 1024);
			// Copying to a ".tmp" name, then moving it over the target, keeps partial data out of
			// the final file.
			Stream to = new BufferedStream(File.Create(filename + ".tmp"), 16 * 1024);

			int b;
			while((b = from.ReadByte()) != -1) {
				to.WriteByte((byte)b);
			}
			from.Close();
			to.Close();
			File.Move(filename + ".tmp", filename, true);
			Console.WriteLine("Saved " + filename);
		}
	}
}
}
