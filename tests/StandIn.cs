using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolraBex.Startup;
using Xunit;

/// <summary>
/// The BaseService stand-in on a free localhost port, serving a program folder of the CPMain4
/// stand-in, RenmeDor.exe and a culture file; and launcher installs in temporary folders.
/// </summary>
public sealed class StandIn : IDisposable
{
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    public readonly int Port;
    public readonly string ServiceUrl;
    public readonly string ProgramFolder = Temp();
    readonly BaseService.Server server;

    public StandIn()
    {
        Port = FreePort();
        ServiceUrl = "http://localhost:" + Port + "/Services/BaseService/Service.asmx";

        File.Copy(Path.Combine(Bin, "CPMain4.exe"), Path.Combine(ProgramFolder, "CPMain4.exe"));
        File.Copy(Path.Combine(Bin, "RenmeDor.exe"), Path.Combine(ProgramFolder, "RenmeDor.exe"));
        Directory.CreateDirectory(Path.Combine(ProgramFolder, "de"));
        File.WriteAllText(Path.Combine(ProgramFolder, "de", "readme.txt"), "Hallo");

        server = new BaseService.Server(Port, ProgramFolder, Bin);
        server.Start();
    }

    /// <summary>A connection to the agency at this stand-in, tested and initialised.</summary>
    public Connection Connect(string agency)
    {
        var conn = new Connection(ServiceUrl, agency, null, false, null, null, null, null);
        Assert.True(conn.TestConnection());
        conn.Init();
        return conn;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static string Temp()
    {
        string dir = Path.Combine(Path.GetTempPath(), "renmedor-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A new install folder holding the launcher and the libraries it loads.</summary>
    public static string Install()
    {
        string dir = Temp();
        foreach (string file in Directory.GetFiles(Bin).Where(f => Path.GetFileName(f).StartsWith("RenmeDor.exe") || Path.GetFileName(f).StartsWith("System.")))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        return dir;
    }

    /// <summary>A SolraBex.ini in the install folder with the agency and the service location.</summary>
    public static void Ini(string install, string agency, string location)
    {
        File.WriteAllText(Path.Combine(install, "SolraBex.ini"), "<SolraBex><Database><AgencyName><![CDATA[" + agency
            + "]]></AgencyName><WebServiceLocation><![CDATA[" + location + "]]></WebServiceLocation></Database></SolraBex>");
    }

    /// <summary>
    /// Runs mono RenmeDor.exe in the install folder and waits for it to end; with stuckOnDialog,
    /// ends it once that holds (a dialog of another process can't be answered from here).
    /// </summary>
    public static void RunLauncher(string install, string[] args, Func<bool> stuckOnDialog = null)
    {
        var psi = new ProcessStartInfo("mono", "RenmeDor.exe " + string.Join(" ", args)) { WorkingDirectory = install, UseShellExecute = false };
        using (Process launcher = Process.Start(psi))
        {
            for (int i = 0; i < 900 && !launcher.WaitForExit(100); i++)
            {
                if (stuckOnDialog != null && stuckOnDialog())
                {
                    Thread.Sleep(500);
                    launcher.Kill();
                    return;
                }
            }
            if (!launcher.HasExited)
            {
                launcher.Kill();
                Assert.Fail("RenmeDor.exe did not end");
            }
            Assert.Null(stuckOnDialog);
        }
    }

    /// <summary>The lines CPMain4.exe wrote to its log in the version folder, once it has written.</summary>
    public static string[] CPMain4Log(string versionFolder)
    {
        string log = Path.Combine(versionFolder, "CPMain4.log");
        for (int i = 0; i < 200 && !File.Exists(log); i++)
            Thread.Sleep(100);
        Thread.Sleep(200);
        return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
    }

    public void Dispose()
    {
        server.Stop();
    }
}

[CollectionDefinition("stand-in")]
public class StandInCollection : ICollectionFixture<StandIn> { }
