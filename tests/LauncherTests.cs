/*
 * Runs the launcher executable through StandIn.RunLauncher in a fresh install folder from
 * StandIn.Install. Each test then checks what was left behind: the Version_ folders and their
 * update.completed markers, the saved ini, ErrorLog.txt, and the argument lines CPMain4Log reads
 * for a version folder. Most tests use the fixture's server. The newer-launcher test starts its
 * own BaseService.Server, whose program folder holds an extra RenmeDor.exe.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>RenmeDor.exe run as its users run it, against the stand-ins.</summary>
[Collection("stand-in")]
public class LauncherTests
{
    readonly StandIn standIn;

    public LauncherTests(StandIn standIn)
    {
        this.standIn = standIn;
    }

    string VersionServiceArg(string version)
    {
        // The expected first argument for CPMain4.exe, built from the fixture's port and the
        // agency's version.
        return "-WebServiceVersionURL:http://localhost:" + standIn.Port + "/Services/VersionService_" + version + "/Service.asmx";
    }

    [Fact]
    public void UpdatesTheAgencysVersionThenStartsCPMain4WithItsArguments()
    {
        string install = StandIn.Install();
        StandIn.RunLauncher(install, new[] { "-AgencyName:DEMO", "-WebServiceLocation:" + standIn.ServiceUrl });

        string version = Path.Combine(install, "Version_7.0.0.0");
        // After a full update, the version folder holds update.completed and the culture
        // subfolder's file.
        Assert.True(File.Exists(Path.Combine(version, "update.completed")));
        Assert.True(File.Exists(Path.Combine(version, "de", "readme.txt")));
        // The options given are passed on in their order. -ArchiveName is added with an empty
        // value because none was given, and -noupdate comes last.
        Assert.Equal(new[] { VersionServiceArg("7.0.0.0") + " -AgencyName:DEMO -WebServiceLocation:" + standIn.ServiceUrl + " -ArchiveName: -noupdate" },
            StandIn.CPMain4Log(version));
    }

    [Fact]
    public void ConnectsWithTheSavedSettings()
    {
        string install = StandIn.Install();
        // The ini names DEMO2, whose version is 7.1.0.0. Run with no arguments, the launcher
        // passes only the version service and -noupdate.
        StandIn.Ini(install, "DEMO2", standIn.ServiceUrl);
        StandIn.RunLauncher(install, new string[0]);

        Assert.Equal(new[] { VersionServiceArg("7.1.0.0") + " -noupdate" }, StandIn.CPMain4Log(Path.Combine(install, "Version_7.1.0.0")));
    }

    [Fact]
    public void CommandLineValuesServeThisRunOnlyAndSkipLaunchStopsAfterConnecting()
    {
        string install = StandIn.Install();
        // The saved settings point at OLD on a port where the service cannot be reached, so the
        // run can only work through the command-line values.
        StandIn.Ini(install, "OLD", "http://localhost:" + StandIn.FreePort() + "/Services/BaseService/Service.asmx");
        string saved = File.ReadAllText(Path.Combine(install, "SolraBex.ini"));

        StandIn.RunLauncher(install, new[] { "-AgencyName:DEMO", "-WebServiceLocation:" + standIn.ServiceUrl, "-skiplaunch" });

        // The ini is unchanged byte for byte, and -skiplaunch stops before any version folder is
        // made.
        Assert.Equal(saved, File.ReadAllText(Path.Combine(install, "SolraBex.ini")));
        Assert.Empty(Directory.GetDirectories(install));
    }

    [Fact]
    public void AMissingCPMain4IsLogged()
    {
        string install = StandIn.Install();
        // The folder is already marked complete but has no CPMain4.exe, so no download replaces
        // the missing file.
        string version = Directory.CreateDirectory(Path.Combine(install, "Version_7.0.0.0")).FullName;
        File.WriteAllText(Path.Combine(version, "update.completed"), "");
        string log = Path.Combine(install, "ErrorLog.txt");

        // RunLauncher is given a check that holds once ErrorLog.txt in the install folder names
        // the missing executable.
        StandIn.RunLauncher(install, new[] { "-AgencyName:DEMO", "-WebServiceLocation:" + standIn.ServiceUrl },
            () => File.Exists(log) && File.ReadAllText(log).Contains("unable to find the file \"" + Path.Combine(version, "CPMain4.exe")));
    }

    [Fact]
    public void ANewerLauncherOnOfferStartsTheNewestVersionWithUpdateStartup()
    {
        string program = StandIn.Temp();
        File.Copy(Path.Combine(standIn.ProgramFolder, "CPMain4.exe"), Path.Combine(program, "CPMain4.exe"));
        // Any assembly with a higher file version than the launcher's stands for a newer RenmeDor.exe.
        File.Copy(typeof(FactAttribute).Assembly.Location, Path.Combine(program, "RenmeDor.exe"));
        int port = StandIn.FreePort();
        // StandIn.Bin is this server's data folder, so it reads the same agencies.xml and writes
        // metrics.log there.
        var server = new BaseService.Server(port, program, StandIn.Bin);
        server.Start();
        try
        {
            string url = "http://localhost:" + port + "/Services/BaseService/Service.asmx";
            string install = StandIn.Install();
            string version = Directory.CreateDirectory(Path.Combine(install, "Version_7.0.0.0")).FullName;
            // The version folder already has a matching CPMain4.exe but no update.completed.
            File.Copy(Path.Combine(program, "CPMain4.exe"), Path.Combine(version, "CPMain4.exe"));

            StandIn.RunLauncher(install, new[] { "-AgencyName:DEMO", "-WebServiceLocation:" + url });
            // When a newer launcher is on offer, CPMain4.exe gets -updatestartup and
            // update.completed is not written.
            Assert.EndsWith(" -updatestartup", StandIn.CPMain4Log(version).Single());
            Assert.False(File.Exists(Path.Combine(version, "update.completed")));

            // The log is deleted so that Single sees only the second run's line.
            File.Delete(Path.Combine(version, "CPMain4.log"));
            StandIn.RunLauncher(install, new[] { "-AgencyName:DEMO", "-WebServiceLocation:" + url, "-skipstartupupdate" });
            // With -skipstartupupdate, the newer launcher is ignored and -noupdate is passed as
            // usual.
            Assert.EndsWith(" -noupdate", StandIn.CPMain4Log(version).Single());
        }
        finally
        {
            server.Stop();
        }
    }
}
