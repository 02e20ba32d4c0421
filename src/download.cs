using System;
using System.IO;
using System.Threading;
using System.Collections;

namespace Download {
class Download {
	
	protected static void Launch(ArrayList urls, int maxThreads) {
		Console.WriteLine("Downloading " + urls.Count + " files using (up to) " + maxThreads + " threads");
		DownloadDispatcher dd = new DownloadDispatcher(urls);
		// Threads beyond the number of URLs get null from the dispatcher at once and end; a count
		// of zero or less starts none.
		for(int i=0; i<maxThreads; i++) {
			DownloadThread dt = new DownloadThread(dd);
			new Thread(new ThreadStart(dt.Run)).Start();
		}
		
	}

	static void Main(string[] args) {
		if(args.Length == 0) {
			Console.WriteLine("download.exe");
			Console.WriteLine("Multithreaded utility for downloading multiple files over HTTP.");
			Console.WriteLine("Usage: download.exe [options] <url ... | url-list-file ...>");
			Console.WriteLine();
			Console.WriteLine("The only currently available option is to specify the number of");
			Console.WriteLine("maximum simultaneous downloads (default 2). Use the option /t=n,");
			Console.WriteLine("where n is the number of threads.");
			Console.WriteLine();
			Console.WriteLine("The remaining arguments should be URL's in the form \"http://...\"");
			Console.WriteLine("or names of files that contain URL's, one per line.");
			return;
		}
		
		int threads = 2;
		ArrayList urls = new ArrayList();
		foreach(string arg in args) {
			String p = arg;
			if(p.StartsWith("/") || p.StartsWith("-")) {
				p = p.Substring(1);
				if(p.StartsWith("t=")) {
					// A non-numeric count such as "/t=x" makes int.Parse throw before any download
					// starts.
					threads = int.Parse(p.Substring(2));
				}
				else {
					throw new Exception("Unknown option " + p);
				}
			}

			if(p.StartsWith("http://")) {
				urls.Add(p);
			}
			if(File.Exists(p)) {
				StreamReader sr = null;
				try {
					sr = new StreamReader(p);
					string line;
					while((line = sr.ReadLine()) != null) {
						line = line.Trim();
						if(line.StartsWith("http://")) {
							urls.Add(line);
						}
						else {
							Console.WriteLine("Ignoring " + line);
						}
					}
				}
				finally {
					if(sr != null) sr.Close();
				}
			}
		}
		Launch(urls, threads);
	}
}

}
