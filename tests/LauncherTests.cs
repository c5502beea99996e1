using System.IO;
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

    [Fact]
    public void UpdatesTheAgencysVersionThenStartsCPMain4WithItsArguments()
    {
        string install = StandIn.Install();
        StandIn.RunLauncher(install, "-AgencyName:DEMO", "-WebServiceLocation:" + standIn.ServiceUrl);

        string version = Path.Combine(install, "Version_7.0.0.0");
        Assert.True(File.Exists(Path.Combine(version, "update.completed")));
        Assert.True(File.Exists(Path.Combine(version, "de", "readme.txt")));
        Assert.Equal(new[] { "-WebServiceVersionURL:http://localhost:" + standIn.Port + "/Services/VersionService_7.0.0.0/Service.asmx"
            + " -AgencyName:DEMO -WebServiceLocation:" + standIn.ServiceUrl + " -ArchiveName: -noupdate" }, StandIn.CPMain4Log(version));
    }
}
