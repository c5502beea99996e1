/*
 * Tests Connection against the server behind the StandIn collection fixture, plus one private
 * BaseService.Server that has its own agencies.xml. The tests cover how Init maps the version
 * settings, how Init fails, which update files are still missing, the metrics and pre-download
 * calls, and the form for the reports download.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using SolraBex.Startup;
using Xunit;

/// <summary>Connection against the BaseService stand-in.</summary>
[Collection("stand-in")]
public class ConnectionTests
{
    readonly StandIn standIn;

    public ConnectionTests(StandIn standIn)
    {
        this.standIn = standIn;
    }

    [Fact]
    public void InitMapsTheVersionSettings()
    {
        Connection conn = standIn.Connect("DEMO");

        string host = "http://localhost:" + standIn.Port;
        Assert.Equal("7.0.0.0", conn.VersionNumber);
        Assert.Equal(host, conn.HostingBaseURL);
        // UpdateFileURL is the hosting base, then /Updates/Version_, then the version number.
        Assert.Equal(host + "/Updates/Version_7.0.0.0", conn.UpdateFileURL);
        Assert.Equal("", conn.UpdateFileLogin);
        Assert.Equal(host + "/CrystalReports", conn.CrystalReportsUrl);
    }

    [Fact]
    public void InitFailsWithItsMessageWhenTheServiceLacksASettingOrTheAgency()
    {
        string data = StandIn.Temp();
        // This agency has only a versionNumber setting, so Init gets an answer that lacks the
        // other settings it needs.
        File.WriteAllText(Path.Combine(data, "agencies.xml"),
            "<agencies><agency name=\"HALF\"><setting key=\"versionNumber\" value=\"7.0.0.0\" /></agency></agencies>");
        int port = StandIn.FreePort();
        var server = new BaseService.Server(port, standIn.ProgramFolder, data);
        server.Start();
        try
        {
            var half = new Connection("http://localhost:" + port + "/Services/BaseService/Service.asmx", "HALF", null, false, null, null, null, null);
            // A missing setting makes Init throw a plain Exception with this fixed message.
            Assert.Equal("Error: Unable to retrieve version information from the web service.  SolraBex will close.",
                Assert.Throws<Exception>(() => half.Init()).Message);
        }
        finally
        {
            // The server is stopped in finally, so its port is released even when the assertion
            // fails.
            server.Stop();
        }
        // An unknown agency makes the server answer with a SOAP fault. Init lets the resulting
        // SoapException through unwrapped, because Assert.Throws checks the exact type.
        Assert.Throws<SoapException>(() => new Connection(standIn.ServiceUrl, "NOPE", null, false, null, null, null, null).Init());
    }

    [Fact]
    public void GetUpdateFilesSkipsPresentFilesAndHonoursUpdateCompleted()
    {
        Connection conn = standIn.Connect("DEMO");
        var target = new VersionInfo(StandIn.Temp()) { TargetVersionNumber = new Version(conn.VersionNumber) };
        Directory.CreateDirectory(target.TargetVersionFolder);
        // This copy matches the size and md5sum the manifest gives for CPMain4.exe, so only the
        // file in the de subfolder is still missing.
        File.Copy(Path.Combine(standIn.ProgramFolder, "CPMain4.exe"), Path.Combine(target.TargetVersionFolder, "CPMain4.exe"));

        // Filename is relative to the version folder, so a file in the de subfolder keeps its
        // subfolder name.
        Assert.Equal(new[] { Path.Combine("de", "readme.txt") }, conn.getUpdateFiles(target).Select(f => f.Filename));
        Assert.True(conn.isUpdateAvailable(target));

        // The update.completed marker wins over the missing file: afterwards nothing is listed and
        // no update is reported.
        File.WriteAllText(Path.Combine(target.TargetVersionFolder, "update.completed"), "");
        Assert.Empty(conn.getUpdateFiles(target));
        Assert.False(conn.isUpdateAvailable(target));
    }

    [Fact]
    public void MetricsAndThePreDownloadVersionReachTheService()
    {
        Connection conn = standIn.Connect("DEMO");
        var client = new ClientIdentification();
        client.Populate();
        client.AgencyName = "DEMO";
        // The fixture's server appends metrics.log in its data folder, which this test expects to
        // be StandIn.Bin. The log is deleted first so that exactly one line is read back.
        string log = Path.Combine(StandIn.Bin, "metrics.log");
        File.Delete(log);

        Assert.True(conn.SubmitVersionDownloadMetrics(client, "7.1.0.0", 3, 4096, 1200, 1, "one file failed"));
        // The server joins the twelve service parameters with pipes, so the client identity
        // fields, then the version, counts, size, time and error text show the order in which
        // SubmitVersionDownloadMetrics passes them.
        Assert.Equal(new[] { string.Join("|", "DEMO", client.DomainName, client.HostName, client.MachineName, client.UserName, client.UserDomain,
            "7.1.0.0", "3", "4096", "1200", "1", "one file failed") }, File.ReadAllLines(log));
        Assert.Equal("7.1.0.0", conn.GetPreDownloadVersion());
        // OLD has no preDownloadVersion attribute, and the server's GetAttribute gives an empty
        // string for an attribute that is not there.
        Assert.Equal("", standIn.Connect("OLD").GetPreDownloadVersion());
    }

    [Fact]
    public void AVersionBelow65OffersTheCrystalReportsDownload()
    {
        Connection conn = standIn.Connect("OLD");
        Assert.True(new Version(conn.VersionNumber).CompareTo(new Version(6, 5)) < 0);

        using (var form = new CrystalReportsDownloadForm(conn.CrystalReportsUrl))
        {
            form.Show();
            // LinkLabel derives from Label, so it is excluded here to leave the single plain
            // label.
            Assert.Contains("administrative rights", form.Controls.OfType<Label>().Single(l => !(l is LinkLabel)).Text);
            Assert.Equal("Download Crystal Reports", form.Controls.OfType<LinkLabel>().Single().Text);
            Assert.NotNull(form.Icon);
        }
    }
}
