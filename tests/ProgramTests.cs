/*
 * Runs the CacheCowCrashRepro entry point against a loopback listener that answers one raw HTTP
 * reply with a chosen Server header, capturing console output and any exception thrown. One test
 * expects that header printed three times; the other expects an InvalidOperationException whose
 * message precedes the final prompt.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class ProgramTests
{
    private static string Run(string server, out Exception error)
    {
        // Port 0 lets the OS pick a free port, read back from LocalEndpoint for the URL argument.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            using var stream = listener.AcceptTcpClient().GetStream();
            stream.Read(new byte[4096]);
            stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nServer: {server}\r\nContent-Length: 2\r\nConnection: close\r\n\r\nhi"));
        });
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader("\n"));
        var args = new[] { $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/" };
        // Invoke wraps the program's exception in TargetInvocationException, so InnerException is
        // the program's own one, or null after a clean run.
        error = Record.Exception(() => Assembly.Load("CacheCowCrashRepro").EntryPoint.Invoke(null, new object[] { args }))?.InnerException;
        listener.Stop();
        return output.ToString().TrimEnd();
    }

    [Fact]
    public void PrintsResponseAndItsRoundTripCopy()
    {
        var output = Run("Test/1.0", out var error);
        Assert.Null(error);
        // Split gives one piece more than there are matches, hence Length - 1.
        Assert.Equal(3, output.Split("Server: Test/1.0").Length - 1);
        Assert.EndsWith("Press any key", output);
    }

    [Fact]
    public void ReportsAndRethrowsAFailedRoundTrip()
    {
        var output = Run("Test/1.0 Other/2.0", out var error);
        Assert.IsType<InvalidOperationException>(error);
        Assert.EndsWith(error.Message + Environment.NewLine + "Press any key", output);
    }
}
