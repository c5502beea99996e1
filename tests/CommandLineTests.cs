/*
 * Tests DECommandLineArgs: which options it reads, when ArgsPassedIn becomes true, and the
 * argument string getCPMainArgs builds for CPMain4.exe, with or without an initialized Connection.
 */
using SolraBex.Startup;
using Xunit;

[Collection("stand-in")]
public class CommandLineTests
{
    readonly StandIn standIn;

    public CommandLineTests(StandIn standIn)
    {
        this.standIn = standIn;
    }

    [Fact]
    public void CPMainReceivesTheVersionServiceTheValueOptionsAndTheUpdateSwitch()
    {
        var args = new DECommandLineArgs(new[] { "-AgencyName:DEMO", "-ArchiveName:MAIN", "-skiplaunch" });
        var conn = new Connection(standIn.ServiceUrl, "DEMO", "MAIN", false, null, null, null, null);
        conn.Init();

        Assert.Equal(" -WebServiceVersionURL:http://localhost:" + standIn.Port + "/Services/VersionService_7.0.0.0/Service.asmx"
            + " -AgencyName:DEMO -ArchiveName:MAIN -noupdate ", args.getCPMainArgs(conn));
    }

    [Fact]
    public void ValueOptionsAreReadAndCountAsPassedIn()
    {
        var args = new DECommandLineArgs(new[] { "-WebServiceLocation:http://localhost/s.asmx", "-ArchiveName:2019" });

        Assert.True(args.ArgsPassedIn);
        Assert.Equal("", args.AgencyName);
        Assert.Equal("http://localhost/s.asmx", args.WebServiceLocation);
        Assert.Equal("2019", args.ArchiveName);
        Assert.False(args.SkipLaunch);
    }

    [Fact]
    public void FlagsMatchWholeAndAloneAreNotPassedInArguments()
    {
        var args = new DECommandLineArgs(new[] { "-skiplaunch", "-SkipStartupUpdate" });

        Assert.True(args.SkipLaunch);
        // The mixed-case spelling leaves SkipStartupUpdate false, while LauncherTests passes the
        // all-lower-case form and gets it honoured.
        Assert.False(args.SkipStartupUpdate);
        Assert.False(args.ArgsPassedIn);
        // With no connection, only the update switch is produced, with one space before it and one
        // after.
        Assert.Equal(" -noupdate ", args.getCPMainArgs(null));
    }
}
