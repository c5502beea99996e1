/*
 * Drives the update path end to end. UpdateFile.CreateFromConfig turns a CPMain4.exe.config
 * manifest into file entries, and each entry checks and copies itself between folders by size and
 * checksum. UpdateForm copies matching files from an earlier Version_ folder, downloads the rest
 * through a Connection, and writes update.log, update.completed and a summary line. The shared
 * StandIn fixture supplies the program folder and a running service for the DEMO agency, while one
 * test starts its own service and an HTTP host so it can pause a download. LockManager is tested
 * separately for the update lock file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using SolraBex.Startup;
using Xunit;

/// <summary>The update: its manifest, its files, the update window and the update lock.</summary>
[Collection("stand-in")]
public class UpdateTests
{
    /// <summary>
    /// Collection fixture shared by these tests; it supplies ProgramFolder and Connect for the DEMO
    /// agency.
    /// </summary>
    readonly StandIn standIn;

    public UpdateTests(StandIn standIn)
    {
        this.standIn = standIn;
    }

    /// <summary>
    /// Four entries: a dll with a version range, a culture resource, an exe, and a name holding
    /// parent-folder steps.
    /// </summary>
    const string Manifest = @"<configuration><runtime><assemblyBinding xmlns=""urn:schemas-microsoft-com:asm.v1"">
        <dependentAssembly><assemblyIdentity name=""Core"" extension=""dll"" size=""5"" md5sum=""5d41402abc4b2a76b9719d911017c592"" />
          <bindingRedirect oldVersion=""0.0.0.0-2.1.40000.7"" newVersion=""2.1.40000.7"" /></dependentAssembly>
        <dependentAssembly><assemblyIdentity name=""Core.resources"" extension=""dll"" size=""5"" md5sum=""5d41402abc4b2a76b9719d911017c592"" culture=""de"" /></dependentAssembly>
        <dependentAssembly><assemblyIdentity name=""RenmeDor"" extension=""exe"" size=""1"" md5sum=""x"" /></dependentAssembly>
        <dependentAssembly><assemblyIdentity name=""../../Evil"" extension=""dll"" size=""1"" md5sum=""x"" /></dependentAssembly>
      </assemblyBinding></runtime></configuration>";

    [Fact]
    public void TheManifestGivesNamesCulturesVersionsAndTheStartupEntry()
    {
        string config = Path.Combine(StandIn.Temp(), "CPMain4.exe.config");
        File.WriteAllText(config, Manifest);
        var files = UpdateFile.CreateFromConfig(config);

        // Filename joins name and extension, and a culture attribute puts the file under a folder
        // of that name, as with de/Core.resources.dll.
        Assert.Equal(new[] { "Core.dll", Path.Combine("de", "Core.resources.dll"), "RenmeDor.exe", "../../Evil.dll" },
            files.Select(f => f.Filename));
        // The version comes from bindingRedirect newVersion; the resource entry has no
        // bindingRedirect, so its Version is null.
        Assert.Equal(new Version(2, 1, 40000, 7), files[0].Version);
        Assert.Null(files[1].Version);
        // Only the exe entry is flagged as the startup file.
        Assert.Equal(new[] { false, false, true, false }, files.Select(f => f.IsStartupFile));
        // A missing manifest yields null, not an exception or an empty list.
        Assert.Null(UpdateFile.CreateFromConfig(config + ".missing"));
        // The manifest is closed once read.
        File.Open(config, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
    }

    [Fact]
    public void FilesAreMatchedByMd5CopiedIntoCultureFoldersAndKeptInsideTheirFolder()
    {
        string config = Path.Combine(StandIn.Temp(), "CPMain4.exe.config");
        File.WriteAllText(config, Manifest);
        var files = UpdateFile.CreateFromConfig(config);
        string source = StandIn.Temp(), target = StandIn.Temp();
        Directory.CreateDirectory(Path.Combine(source, "de"));
        File.WriteAllText(Path.Combine(source, "de", "Core.resources.dll"), "hello");
        File.WriteAllText(Path.Combine(source, "Core.dll"), "hullo");

        // A file counts as present only if it matches the manifest entry: the resource written
        // with hello is accepted, while Core.dll written with hullo is rejected even though both
        // are five bytes long.
        Assert.True(files[1].ExistsInFolder(source));
        Assert.False(files[0].ExistsInFolder(source));
        // A file that isn't there at all also reports false, without throwing.
        Assert.False(files[0].ExistsInFolder(target));

        // CopyToFolder creates the de culture folder under the target before copying into it.
        Assert.True(files[1].CopyToFolder(source, target));
        Assert.True(files[1].ExistsInFolder(target));

        // The ../../ entry would resolve outside the folder, so ExistsInFolder refuses it with
        // InvalidOperationException instead of looking.
        Assert.Throws<InvalidOperationException>(() => files[3].ExistsInFolder(target));
        using (var dialogs = new Dialogs())
        {
            // CopyToFolder turns failures into a false result and an error dialog; the second
            // call, onto a target that already holds the file, fails the same way.
            Assert.False(files[3].CopyToFolder(source, target));
            Assert.False(files[1].CopyToFolder(source, target));
            Assert.Equal(new[] { "SolraBex Error", "SolraBex Error" }, dialogs.Captions);
        }
    }

    /// <summary>
    /// Builds a VersionInfo in a new working folder that aims at the given version.
    /// </summary>
    VersionInfo Target(string version)
    {
        return new VersionInfo(StandIn.Temp()) { TargetVersionNumber = new Version(version) };
    }

    bool RunUpdateForm(Connection conn, VersionInfo target)
    {
        var form = new UpdateForm(conn, target);
        bool closed = false;
        form.updateFormClosed += () => closed = true;
        // Application.Run blocks until the form closes, so by the time it returns the update has
        // finished or failed, and the updateFormClosed event must have fired.
        Application.Run(form);
        Assert.True(closed);
        return form.UpdateCompleted;
    }

    [Fact]
    public void TheUpdateWindowCopiesFromThePreviousVersionAndDownloadsTheRest()
    {
        // The DEMO agency's version number becomes the target, and the summary below records it as
        // 7.0.0.0.
        Connection conn = standIn.Connect("DEMO");
        VersionInfo target = Target(conn.VersionNumber);
        // The earlier Version_ folder is where the form finds files it can copy instead of
        // downloading them.
        string previous = Directory.CreateDirectory(Path.Combine(target.WorkingFolder, "Version_6.9.0.0")).FullName;
        File.Copy(Path.Combine(standIn.ProgramFolder, "CPMain4.exe"), Path.Combine(previous, "CPMain4.exe"));
        // A damaged copy already in the version folder is replaced.
        Directory.CreateDirectory(Path.Combine(target.TargetVersionFolder, "de"));
        // Three bytes that don't match the manifest, so the form must download de/readme.txt over
        // them.
        File.WriteAllText(Path.Combine(target.TargetVersionFolder, "de", "readme.txt"), "Hal");

        using (var dialogs = new Dialogs())
        {
            Assert.True(RunUpdateForm(conn, target));
            Assert.Empty(dialogs.Captions);
        }

        // update.log gets one line per file, saying whether it was copied or downloaded, with the
        // culture folder kept in the path.
        Assert.Equal(new[] { "Copying CPMain4.exe", "Downloading " + Path.Combine("de", "readme.txt") },
            File.ReadAllLines(Path.Combine(target.TargetVersionFolder, "update.log")));
        Assert.Equal("Hallo", File.ReadAllText(Path.Combine(target.TargetVersionFolder, "de", "readme.txt")));
        // update.completed marks the version folder as finished; the failure and cancel tests
        // check that it is absent.
        Assert.True(File.Exists(Path.Combine(target.TargetVersionFolder, "update.completed")));
        // The summary is one pipe-separated line: the target version, one copied file and its byte
        // count, then at indexes 4 and 5 one downloaded file of five bytes (Hallo).
        string[] summary = File.ReadAllLines(Path.Combine(target.WorkingFolder, "ClientMetrics_UpdateSummary.log")).Single().Split('|');
        long size = new FileInfo(Path.Combine(previous, "CPMain4.exe")).Length;
        Assert.Equal(new[] { "7.0.0.0", "1", size.ToString() }, summary.Take(3));
        Assert.Equal(new[] { "1", "5" }, summary.Skip(4).Take(2));
        // Index 10 is 0 for this finished run, while the cancelled run below ends in 1.
        Assert.Equal("0", summary[10]);
    }

    [Fact]
    public void AFailedDownloadIsReportedAndTheUpdateNotCompleted()
    {
        Connection conn = standIn.Connect("DEMO");
        VersionInfo target = Target(conn.VersionNumber);
        Directory.CreateDirectory(target.TargetVersionFolder);
        // The manifest already in the version folder lists a file that no host serves, so its
        // download fails.
        File.WriteAllText(Path.Combine(target.TargetVersionFolder, "CPMain4.exe.config"),
            "<configuration><dependentAssembly><assemblyIdentity name=\"missing\" extension=\"txt\" size=\"1\" md5sum=\"x\" /></dependentAssembly></configuration>");

        using (var dialogs = new Dialogs())
        {
            Assert.False(RunUpdateForm(conn, target));
            // The failed download shows its own error first, then the form's Update Failed dialog.
            Assert.Equal(new[] { "SolraBex Error", "Update Failed" }, dialogs.Captions);
        }
        Assert.False(File.Exists(Path.Combine(target.TargetVersionFolder, "update.completed")));
    }

    [Fact]
    public void ClosingTheUpdateWindowAsksThenCancelsTheFilesNotYetBegun()
    {
        // An update host that holds back the first download until the test lets it go.
        int gatePort = StandIn.FreePort();
        // This listener is the hosting base URL that agencies.xml names below.
        var gate = new HttpListener();
        gate.Prefixes.Add("http://localhost:" + gatePort + "/");
        gate.Start();
        var requested = new ManualResetEvent(false);
        var release = new ManualResetEvent(false);
        // The download body is a zip holding a.txt, the first entry in the manifest below.
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
        using (var entry = new StreamWriter(archive.CreateEntry("a.txt").Open()))
            entry.Write("hello");
        new Thread(() =>
        {
            // GetContext blocks for each request, and the loop closes every response, including
            // the skipped ones.
            for (HttpListenerContext c; (c = gate.GetContext()) != null; c.Response.Close())
            {
                if (!c.Request.Url.AbsolutePath.EndsWith(".zip"))
                    continue;
                // The first zip request signals the test and then waits on release, so the
                // download stays in progress while the window is being closed.
                requested.Set();
                release.WaitOne();
                byte[] body = zip.ToArray();
                c.Response.OutputStream.Write(body, 0, body.Length);
            }
        }) { IsBackground = true }.Start();

        string data = StandIn.Temp();
        // A GATE agency whose hostingBaseURL points at the gate, so its update files are fetched
        // from there.
        File.WriteAllText(Path.Combine(data, "agencies.xml"), "<agencies><agency name=\"GATE\"><setting key=\"versionNumber\" value=\"7.0.0.0\" />"
            + "<setting key=\"hostingBaseURL\" value=\"http://localhost:" + gatePort + "\" /><setting key=\"updateFileLogin\" value=\"\" />"
            + "<setting key=\"updateFilePassword\" value=\"\" /><setting key=\"crystalReportsUrl\" value=\"\" /></agency></agencies>");
        int port = StandIn.FreePort();
        var server = new BaseService.Server(port, standIn.ProgramFolder, data);
        server.Start();
        try
        {
            // Connects to this test's own service, not the shared one, for the GATE agency.
            var conn = new Connection("http://localhost:" + port + "/Services/BaseService/Service.asmx", "GATE", null, false, null, null, null, null);
            conn.Init();
            VersionInfo target = Target(conn.VersionNumber);
            Directory.CreateDirectory(target.TargetVersionFolder);
            // Two entries: a, which the gate serves, and b, which is never begun once the user
            // cancels.
            File.WriteAllText(Path.Combine(target.TargetVersionFolder, "CPMain4.exe.config"), "<configuration>"
                + "<dependentAssembly><assemblyIdentity name=\"a\" extension=\"txt\" size=\"5\" md5sum=\"5d41402abc4b2a76b9719d911017c592\" /></dependentAssembly>"
                + "<dependentAssembly><assemblyIdentity name=\"b\" extension=\"txt\" size=\"5\" md5sum=\"x\" /></dependentAssembly></configuration>");

            var form = new UpdateForm(conn, target);
            // Dialogs answers Yes, accepting the Cancel Update question.
            using (var dialogs = new Dialogs(DialogResult.Yes))
            {
                new Thread(() =>
                {
                    // Waits at most 20 seconds for the download of a.txt to start.
                    requested.WaitOne(20000);
                    // Close must run on the form's thread, so it is posted with BeginInvoke.
                    form.BeginInvoke((MethodInvoker)form.Close);
                    // The gate stays shut until the confirm dialog has appeared and another half
                    // second has passed, so the cancel lands while a.txt is still downloading.
                    while (dialogs.Captions.Length == 0)
                        Thread.Sleep(50);
                    Thread.Sleep(500);
                    release.Set();
                }).Start();
                Application.Run(form);
                Assert.Equal(new[] { "Cancel Update" }, dialogs.Captions);
            }

            Assert.False(form.UpdateCompleted);
            // The file already in progress finishes and is logged, but b is never started.
            Assert.Equal(new[] { "Downloading a.txt" }, File.ReadAllLines(Path.Combine(target.TargetVersionFolder, "update.log")));
            string summary = Path.Combine(target.WorkingFolder, "ClientMetrics_UpdateSummary.log");
            // The summary can appear after Application.Run returns, so the test polls for up to
            // five seconds (100 waits of 50 ms).
            for (int i = 0; i < 100 && !File.Exists(summary); i++)
                Thread.Sleep(50);
            // The line ends in 1 here, where the finished run has 0.
            Assert.EndsWith("|1", File.ReadAllLines(summary).Single());
            Assert.False(File.Exists(Path.Combine(target.TargetVersionFolder, "update.completed")));
        }
        finally
        {
            // Both servers are stopped even when an assertion fails, which frees their ports.
            server.Stop();
            gate.Close();
        }
    }

    [Fact]
    public void TheUpdateLockIsSeenWhileHeldTellsWhoAndWhenAndIsReleased()
    {
        string dir = StandIn.Temp();
        // A leftover lock file holding plain text doesn't count as a held lock, and obtainLock
        // still succeeds over it.
        File.WriteAllText(Path.Combine(dir, "CPUpdate.lck"), "left behind");
        var holder = new LockManager(dir, "CPUpdate.lck");
        var other = new LockManager(dir, "CPUpdate.lck");
        Assert.False(other.lockExists());

        var when = new DateTime(2026, 12, 14, 9, 30, 15);
        // obtainLock records who, when and which version folder, and a second manager reads all
        // three back through getLockInformation.
        Assert.True(holder.obtainLock("jane", when, Path.Combine(dir, "Version_6.9.0.0")));
        Assert.True(other.lockExists());
        LockDetails details = other.getLockInformation();
        Assert.Equal("jane", details.lockUser);
        Assert.Equal(when, details.lockDate);
        Assert.Equal(Path.Combine(dir, "Version_6.9.0.0"), details.lockVersion);

        // releaseLock deletes the file, so other managers stop seeing the lock.
        holder.releaseLock();
        Assert.False(File.Exists(Path.Combine(dir, "CPUpdate.lck")));
        Assert.False(other.lockExists());
    }
}
