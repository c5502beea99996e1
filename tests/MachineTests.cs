/*
 * Exercises code that works on process-wide or machine-wide state. DEProxy replaces the global
 * WebRequest.DefaultWebProxy, EnvironmentInfo describes this process, and WorkstationInfo reads
 * framework keys under HKEY_LOCAL_MACHINE. VersionUtility and VersionInfo read versions from
 * folder names, config files and file versions. The proxy test restores the original proxy in
 * finally, and the registry test deletes the keys it made, so later tests see the machine as
 * before. The Dialogs captions show which calls report an error to the user and which stay silent.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using SolraBex.Startup;
using Xunit;

/// <summary>The proxy, the diagnostics and the version readers, on this machine and these files.</summary>
public class MachineTests
{
    [Fact]
    public void TheGlobalProxyIsSetWithCredentialsOnlyWhenBothAreGiven()
    {
        // DefaultWebProxy belongs to the whole process, so it is saved here and restored in
        // finally.
        IWebProxy original = WebRequest.DefaultWebProxy;
        try
        {
            new DEProxy("proxy.local", "3128", "jane", "s3cret").SetGlobalProxy();
            var proxy = (WebProxy)WebRequest.DefaultWebProxy;
            // The host and port become the proxy address. Because both a user and a password are
            // given, a NetworkCredential with that user is attached.
            Assert.Equal(new Uri("http://proxy.local:3128/"), proxy.Address);
            Assert.Equal("jane", ((NetworkCredential)proxy.Credentials).UserName);

            new DEProxy("other.local", "", "jane", "").SetGlobalProxy();
            proxy = (WebProxy)WebRequest.DefaultWebProxy;
            // An empty port leaves the address without one. An empty password leaves the proxy
            // with no credentials at all.
            Assert.Equal(new Uri("http://other.local/"), proxy.Address);
            Assert.Null(proxy.Credentials);

            using (var dialogs = new Dialogs())
            {
                // A null port, user and password still set the proxy, and no dialog is shown.
                new DEProxy("third.local", null, null, null).SetGlobalProxy();
                Assert.Empty(dialogs.Captions);
            }
            proxy = (WebProxy)WebRequest.DefaultWebProxy;
            Assert.Equal(new Uri("http://third.local/"), proxy.Address);

            new DEProxy("", "", null, null).SetGlobalProxy();
            // An empty host keeps the current proxy instance in place.
            Assert.Same(proxy, WebRequest.DefaultWebProxy);
        }
        finally
        {
            WebRequest.DefaultWebProxy = original;
        }
    }

    [Fact]
    public void SystemDetailsDescribeThisMachineAndProcess()
    {
        string details = new EnvironmentInfo().SystemDetails;

        Assert.Contains("Machine Name: " + Environment.MachineName, details);
        Assert.Contains("Current Dir: " + Environment.CurrentDirectory, details);
        // The current assembly is reported by its full name, which starts with the launcher's
        // assembly name and its version.
        Assert.Contains("Current Assembly: RenmeDor, Version=", details);
    }

    [Fact]
    public void InstalledFrameworksAreReadFromTheRegistry()
    {
        const string ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        string before = WorkstationInfo.GetDotNetVersionsInstalled();
        try
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ndp + "v2.0.50727"))
            {
                // Install 1 with SP 2 reports as "2.0:2". The v3.0 key reports from
                // Setup\InstallSuccess and the v4 key from Full\Install, each with service pack 0,
                // joined with pipes.
                key.SetValue("Install", 1);
                key.SetValue("SP", 2);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ndp + @"v3.0\Setup"))
                key.SetValue("InstallSuccess", 1);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ndp + @"v4\Full"))
                key.SetValue("Install", 1);

            Assert.Equal("2.0:2|3.0:0|4.0-FULL:0", WorkstationInfo.GetDotNetVersionsInstalled());
        }
        finally
        {
            foreach (string key in new[] { "v2.0.50727", "v3.0", "v4" })
                Registry.LocalMachine.DeleteSubKeyTree(ndp + key, false);
        }
        Assert.Equal(before, WorkstationInfo.GetDotNetVersionsInstalled());
    }

    [Fact]
    public void VersionsAreReadFromFolderNamesConfigFilesAndFileVersions()
    {
        string dir = StandIn.Temp();
        File.WriteAllText(Path.Combine(dir, "CPMain4.exe.config"),
            "<configuration><appSettings><add key=\"VersionMajor\" value=\"7\" /><add key=\"VersionMinor\" value=\"1\" />"
            + "<add key=\"VersionPrivate\" value=\"12\" /><add key=\"Theme\" value=\"dark\" /></appSettings></configuration>");

        Assert.Equal(new Version(7, 0, 2, 15), VersionUtility.getVersionFromFolderName(Path.Combine(dir, "Version_7.0.2.15")));
        Assert.Equal(new Version(7, 1, 0, 12), VersionUtility.getVersionFromConfigFile(dir, "CPMain4.exe.config"));
        // The file version of the CPMain4.exe beside the test assembly is expected to be 1.0.0.0.
        Assert.Equal(new Version(1, 0, 0, 0), VersionUtility.getVersionFromFVI(StandIn.Bin, "CPMain4.exe"));

        Assert.Throws<FileNotFoundException>(() => VersionUtility.getVersionFromFVI(dir, "CPMain4.exe"));
        // ThrowsAny accepts any IOException subtype for the missing config file.
        Assert.ThrowsAny<IOException>(() => VersionUtility.getVersionFromConfigFile(dir, "missing.config"));
        using (var dialogs = new Dialogs())
        {
            // A two-part folder name yields 0.0.0.0. A build part of 40000 parses as given. The
            // two calls together show exactly one dialog.
            Assert.Equal(new Version(0, 0, 0, 0), VersionUtility.getVersionFromFolderName(Path.Combine(dir, "Version_7.0")));
            Assert.Equal(new Version(7, 0, 40000, 1), VersionUtility.getVersionFromFolderName(Path.Combine(dir, "Version_7.0.40000.1")));
            Assert.Equal(new[] { "SolraBex Error" }, dialogs.Captions);
        }
    }

    [Fact]
    public void ThePreviousFolderIsTheHighestBelowTheTargetAndTheNewestIsTheHighest()
    {
        string dir = StandIn.Temp();
        foreach (string name in new[] { "Version_1.0.0.0", "Version_1.0.0.4", "Version_1.0.1.0", "Version_1.0.1.2", "Version_1.0.0.10" })
            Directory.CreateDirectory(Path.Combine(dir, name));

        var info = new VersionInfo(dir) { TargetVersionNumber = new Version(1, 0, 1, 0) };
        Assert.Equal(Path.Combine(dir, "Version_1.0.0.10"), info.PreviousVersionFolder);
        info.TargetVersionNumber = new Version(1, 0, 0, 0);
        Assert.Equal("", info.PreviousVersionFolder);

        var newest = new VersionInfo(dir);
        newest.setNewestVersionAsTargetVerson();
        Assert.Equal(new Version(1, 0, 1, 2), newest.TargetVersionNumber);
        Assert.Equal(Path.Combine(dir, "Version_1.0.1.2"), newest.TargetVersionFolder);
    }
}
