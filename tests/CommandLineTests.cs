using SolraBex.Startup;
using Xunit;

public class CommandLineTests
{
    [Fact]
    public void CPMainReceivesTheValueOptionsAndTheUpdateSwitch()
    {
        var args = new DECommandLineArgs(new[] { "-AgencyName:DEMO", "-WebServiceLocation:http://localhost/s.asmx", "-skiplaunch" });
        var conn = new Connection("http://localhost/s.asmx", "DEMO", null, false, null, null, null, null);

        Assert.Equal(" -AgencyName:DEMO -WebServiceLocation:http://localhost/s.asmx -ArchiveName: -noupdate ", args.getCPMainArgs(conn));
    }
}
