/*
 * Exercises the static DEConfig settings against an XML file that IniFileMgr reads and writes.
 * Each setter saves to disk at once, Init loads a file and replaces whatever values are in memory,
 * and CanSaveSettings can hold changes back from disk. Every test first calls Init on a new file
 * under StandIn.Temp(), because DEConfig keeps one shared file and one set of values across tests.
 * The tests also pin how empty proxy values, declarations, empty elements and unparsable files are
 * handled.
 */
using System.IO;
using System.Windows.Forms;
using SolraBex.Startup;
using Xunit;

/// <summary>DEConfig over IniFileMgr: the settings store SolraBex.ini.</summary>
public class SettingsTests
{
    [Fact]
    public void EveryPropertyIsWrittenAtOnceAndReadBackByInit()
    {
        // Each call to StandIn.Temp() is used as a separate folder, so the file starts out absent
        // and the tests don't see each other's writes.
        string ini = Path.Combine(StandIn.Temp(), "SolraBex.ini");
        DEConfig.Init(ini);
        // Every setter writes the file straight away, so the file read below follows with no
        // explicit save call.
        DEConfig.AgencyName = "DEMO";
        DEConfig.WebServiceLocation = "http://localhost:8088/Services/BaseService/Service.asmx";
        DEConfig.ProxyUri = "proxy.local";
        DEConfig.ProxyPort = "3128";
        DEConfig.ProxyUserName = "jane";
        DEConfig.ProxyPassword = "s3cret";
        DEConfig.ShortcutsCreated = true;
        DEConfig.AllUsersShortcutCreationAttempted = true;
        DEConfig.AllUsersShortcutsCreated = true;
        DEConfig.ShortcutCreationList = new[] { "Desktop", "StartMenu" };
        DEConfig.SolraBexDotNet2Executable = "CPMain2.exe";
        DEConfig.SolraBexDotNet4Executable = "CPMain4.exe";
        string written = File.ReadAllText(ini);
        // Values are stored as CDATA inside their elements, so text such as a URL with colons and
        // slashes is kept verbatim.
        Assert.Contains("<AgencyName><![CDATA[DEMO]]></AgencyName>", written);
        // The proxy user name and password never appear as plain text in the file, yet Init reads
        // them back unchanged below, so they are stored in some other form.
        Assert.DoesNotContain("jane", written);
        Assert.DoesNotContain("s3cret", written);

        // Another file's defaults in memory, then the first file read back.
        DEConfig.Init(Path.Combine(StandIn.Temp(), "SolraBex.ini"));
        // Changing a value after loading the other file shows that the next Init replaces
        // in-memory values instead of keeping them, so the true read back below comes from disk.
        DEConfig.ShortcutsCreated = false;
        DEConfig.Init(ini);

        Assert.Equal("DEMO", DEConfig.AgencyName);
        Assert.Equal("http://localhost:8088/Services/BaseService/Service.asmx", DEConfig.WebServiceLocation);
        Assert.Equal("proxy.local", DEConfig.ProxyUri);
        Assert.Equal("3128", DEConfig.ProxyPort);
        Assert.Equal("jane", DEConfig.ProxyUserName);
        Assert.Equal("s3cret", DEConfig.ProxyPassword);
        Assert.True(DEConfig.ShortcutsCreated);
        Assert.True(DEConfig.AllUsersShortcutCreationAttempted);
        Assert.True(DEConfig.AllUsersShortcutsCreated);
        // The shortcut list round-trips as an array with its order kept.
        Assert.Equal(new[] { "Desktop", "StartMenu" }, DEConfig.ShortcutCreationList);
        Assert.Equal("CPMain2.exe", DEConfig.SolraBexDotNet2Executable);
        Assert.Equal("CPMain4.exe", DEConfig.SolraBexDotNet4Executable);
    }

    [Fact]
    public void EmptyProxyValuesDeleteTheirKeys()
    {
        string ini = Path.Combine(StandIn.Temp(), "SolraBex.ini");
        DEConfig.Init(ini);
        DEConfig.ProxyUri = "proxy.local";
        DEConfig.ProxyUserName = "jane";
        // URI is the element the proxy address is written under.
        Assert.Contains("<URI>", File.ReadAllText(ini));

        // Setting each proxy value to the empty string removes its element rather than leaving an
        // empty one.
        DEConfig.ProxyUri = "";
        DEConfig.ProxyPort = "";
        DEConfig.ProxyUserName = "";
        DEConfig.ProxyPassword = "";
        string left = File.ReadAllText(ini);
        foreach (string key in new[] { "<URI>", "<Port>", "<UserName>", "<Password>" })
            Assert.DoesNotContain(key, left);
    }

    [Fact]
    public void NoSettingIsWrittenOnceSavingIsTurnedOff()
    {
        string ini = Path.Combine(StandIn.Temp(), "SolraBex.ini");
        DEConfig.Init(ini);
        DEConfig.AgencyName = "DEMO";
        string saved = File.ReadAllText(ini);

        // DEConfig is static, so saving is switched back on before the asserts; leaving it off
        // would stop later tests from writing their files.
        DEConfig.CanSaveSettings = false;
        DEConfig.AgencyName = "OTHER";
        DEConfig.CanSaveSettings = true;

        // With saving off the new value still lives in memory, but the file text is exactly what
        // it was before.
        Assert.Equal("OTHER", DEConfig.AgencyName);
        Assert.Equal(saved, File.ReadAllText(ini));
    }

    [Fact]
    public void AFileWithADeclarationOrEmptyElementsIsReadAndWritten()
    {
        string ini = Path.Combine(StandIn.Temp(), "SolraBex.ini");
        File.WriteAllText(ini, "<?xml version=\"1.0\"?><SolraBex><Database><AgencyName /></Database></SolraBex>");
        DEConfig.Init(ini);
        // An empty self-closed element reads back as the empty string, not null.
        Assert.Equal("", DEConfig.AgencyName);
        // A value written into a file that began with a declaration survives a reload.
        DEConfig.WebServiceLocation = "http://localhost:8088/Services/BaseService/Service.asmx";
        DEConfig.Init(ini);
        Assert.Equal("http://localhost:8088/Services/BaseService/Service.asmx", DEConfig.WebServiceLocation);

        var mgr = new IniFileMgr();
        Assert.True(mgr.OpenIniFile(ini, "SolraBex"));
        // The assertions pin that SetIniValue returns false for this path both after OpenIniFile
        // succeeds and on a manager that was never opened.
        Assert.False(mgr.SetIniValue("Database/AgencyName", "DEMO"));
        Assert.False(new IniFileMgr().SetIniValue("Database/AgencyName", "DEMO"));
    }

    [Fact]
    public void AnUnreadableFileIsReplaced()
    {
        string ini = Path.Combine(StandIn.Temp(), "SolraBex.ini");
        // The root and Database elements are never closed, so the file can't be parsed.
        File.WriteAllText(ini, "<?xml version=\"1.0\"?><SolraBex><Database>");
        using (var dialogs = new Dialogs())
        {
            // Init reports the parse failure in a single dialog titled Ini FileMgr and carries on
            // instead of throwing.
            DEConfig.Init(ini);
            Assert.Equal(new[] { "Ini FileMgr" }, dialogs.Captions);
        }
        Assert.Equal("", DEConfig.AgencyName);
        // The broken file is overwritten with an empty SolraBex root, and later setters write into
        // that new file.
        Assert.Equal("<SolraBex />", File.ReadAllText(ini));
        DEConfig.AgencyName = "DEMO";
        Assert.Contains("DEMO", File.ReadAllText(ini));
    }
}
