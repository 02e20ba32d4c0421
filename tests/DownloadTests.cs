/*
 * Integration tests that start a local HTTP server on a loopback port, run the built download
 * program as a child process and check its exit code, printed text and saved files. The
 * constructor picks the port and starts the serving loop, and Dispose closes the server and
 * deletes the temporary folder. xUnit creates a new instance for each test, so each test gets its
 * own server and folder. Run returns the program's stdout followed by its stderr as one string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Download {
public class DownloadTests : IDisposable {

	private HttpListener server = new HttpListener();
	private String prefix;
	private String dir = Directory.CreateTempSubdirectory().FullName;

	// serves every path with the bytes "served <path>", and /missing as not found
	public DownloadTests() {
		// Port 0 makes the OS choose a free port; it is released here so the HttpListener prefix
		// can use it.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		server.Prefixes.Add(prefix);
		server.Start();
		Task.Run(() => {
			while(server.IsListening) {
				HttpListenerContext c = server.GetContext();
				if(c.Request.RawUrl == "/missing") c.Response.StatusCode = 404;
				// RawUrl keeps percent escapes, so a request for /a%20x.txt is answered with
				// "served /a%20x.txt".
				byte[] body = Encoding.UTF8.GetBytes("served " + c.Request.RawUrl);
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		});
	}

	public void Dispose() {
		server.Close();
		Directory.Delete(dir, true);
	}

	// runs the built program as a user does, in the given folder; returns its exit code
	private int Run(String folder, out String output, params String[] args) {
		ProcessStartInfo psi = new ProcessStartInfo("dotnet");
		psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "download.dll"));
		foreach(String arg in args) psi.ArgumentList.Add(arg);
		psi.WorkingDirectory = folder;
		psi.RedirectStandardOutput = true;
		psi.RedirectStandardError = true;
		Process p = Process.Start(psi);
		// Reading stderr asynchronously while stdout is read keeps both pipes draining, so a full
		// pipe cannot block the child.
		Task<String> err = p.StandardError.ReadToEndAsync();
		output = p.StandardOutput.ReadToEnd() + err.Result;
		Assert.True(p.WaitForExit(60000));
		return p.ExitCode;
	}

	[Fact]
	public void NoArgumentsPrintsUsage() {
		String output;
		Assert.Equal(0, Run(dir, out output));
		Assert.Contains("Usage: download.exe [options] <url ... | url-list-file ...>", output);
	}

	[Fact]
	public void DownloadsUrlsAndListFiles() {
		// The surrounding spaces check that list lines are trimmed, and the second line checks
		// that non-URLs are skipped.
		File.WriteAllText(Path.Combine(dir, "list.txt"), "  " + prefix + "b.txt \nnot a url\n");
		String output;
		// The count is two: one URL argument plus one valid line from the list file.
		Assert.Equal(0, Run(dir, out output, "-t=3", prefix + "a%20x.txt", "list.txt"));
		Assert.Contains("Ignoring not a url", output);
		Assert.Contains("Downloading 2 files using (up to) 3 threads", output);
		Assert.Contains("Saved a x.txt", output);
		Assert.Contains("Saved b.txt", output);
		Assert.Equal("served /a%20x.txt", File.ReadAllText(Path.Combine(dir, "a x.txt")));
		Assert.Equal("served /b.txt", File.ReadAllText(Path.Combine(dir, "b.txt")));
		// a failed URL is reported and the thread goes on; an existing file is replaced
		Assert.Equal(1, Run(dir, out output, "-t=1", prefix + "missing", prefix + "b.txt"));
		Assert.Contains("Failed " + prefix + "missing", output);
		Assert.Contains("Saved b.txt", output);
	}

	[Fact]
	public void UnknownOptionFails() {
		String output;
		Assert.NotEqual(0, Run(dir, out output, "-q"));
		Assert.Contains("Unknown option q", output);
	}

	[Fact]
	public void NameOutsideFolderIsIgnored() {
		String work = Directory.CreateDirectory(Path.Combine(dir, "work")).FullName;
		String output;
		// "..%2Fx.txt" decodes to "../x.txt", which would land one level above work; the bare
		// prefix yields an empty name.
		Assert.Equal(0, Run(work, out output, prefix + "..%2Fx.txt", prefix));
		Assert.Contains("Ignoring " + prefix + "..%2Fx.txt", output);
		Assert.Contains("Ignoring " + prefix + Environment.NewLine, output);
		Assert.False(File.Exists(Path.Combine(dir, "x.txt")));
	}

	[Fact]
	public void UrlDecodeWithoutOrWithAdjacentEscapes() {
		Assert.Equal("plain.txt", Util.UrlDecode("plain.txt"));
		// Each of the two adjacent escapes is decoded: %20 becomes a space and %2B becomes '+'.
		Assert.Equal("a +b", Util.UrlDecode("a%20%2Bb"));
	}
}
}
