/*
 * Drives the connection dialog (DatabaseForm) and the progress window (ProgressForm) directly.
 * Private fields and handlers are reached by their names through reflection. The dialog test first
 * points DEConfig at a fresh ini and a port from FreePort. It then checks the order of the failure
 * dialogs, that a valid connection is set on Startup.connection, and what saveToIni writes. It
 * resets that static field at the end. The progress test runs the form on its own UI thread and
 * updates it from the test thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolraBex.Startup;
using Xunit;

/// <summary>The connection dialog and the progress window.</summary>
[Collection("stand-in")]
public class FormTests
{
    readonly StandIn standIn;

    public FormTests(StandIn standIn)
    {
        this.standIn = standIn;
    }

    static T Control<T>(Form form, string name)
    {
        // GetField returns null for a name the form does not have, and GetValue on that null
        // throws a NullReferenceException. A renamed designer field therefore fails here, not at
        // an assertion.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    [Fact]
    public void TheConnectionDialogAsksTestsAndHandsOnAConnectionToSave()
    {
        string ini = Path.Combine(StandIn.Temp(), "SolraBex.ini");
        DEConfig.Init(ini);
        // The saved location uses a port from FreePort, so the first connection attempt with an
        // agency fails.
        DEConfig.WebServiceLocation = "http://localhost:" + StandIn.FreePort() + "/Services/BaseService/Service.asmx";
        DEConfig.AgencyName = "";
        // The dialog stores a successful connection in this static field, so it is cleared first.
        Startup.connection = null;

        using (var dialogs = new Dialogs(DialogResult.Yes))
        using (var form = new DatabaseForm(false))
        {
            form.Show();
            var agency = Control<TextBox>(form, "txtAgencyName");
            var location = Control<TextBox>(form, "txtWebServiceLocation");
            var advanced = Control<Panel>(form, "pnlAdvanced");
            var connect = Control<Button>(form, "btnOK");
            Assert.Equal(DEConfig.WebServiceLocation, location.Text);
            Assert.False(advanced.Visible);

            int basicWidth = form.Width;
            // The private link handler is invoked with null sender and arguments; it shows the
            // advanced panel and widens the form.
            form.GetType().GetMethod("lnkToggleAdvanced_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
            Assert.True(advanced.Visible);
            Assert.True(form.Width > basicWidth);

            // With the agency empty, the first click gives "Invalid Data Entry". With DEMO but the
            // unreachable location, the second gives "Database Connection Failed". The asserted
            // order depends on both clicks.
            connect.PerformClick();
            agency.Text = "DEMO";
            connect.PerformClick();
            Assert.False(form.ConnectionValid);
            Assert.Equal(new[] { "Invalid Data Entry", "Database Connection Failed" }, dialogs.Captions);

            location.Text = standIn.ServiceUrl;
            Control<TextBox>(form, "txtUsername").Text = "jane";
            Control<TextBox>(form, "txtPassword").Text = "s3cret";
            // With the fixture's URL and proxy credentials filled in, this third click connects.
            connect.PerformClick();
            Assert.True(form.ConnectionValid);
        }
        using (var reopened = new DatabaseForm(false))
        {
            // A new dialog opens with the URL and user name of the last successful connection.
            Assert.Equal(standIn.ServiceUrl, Control<TextBox>(reopened, "txtWebServiceLocation").Text);
            Assert.Equal("jane", Control<TextBox>(reopened, "txtUsername").Text);
        }

        Startup.connection.saveToIni();
        string saved = File.ReadAllText(ini);
        Assert.Contains("<AgencyName><![CDATA[DEMO]]></AgencyName>", saved);
        Assert.Contains("<WebServiceLocation><![CDATA[" + standIn.ServiceUrl + "]]></WebServiceLocation>", saved);
        // A UserName element is written, but the plain user name never appears in the file. The
        // password still comes back through DEConfig.Init, so the stored value can be read back.
        Assert.Contains("<UserName>", saved);
        Assert.DoesNotContain("jane", saved);
        DEConfig.Init(ini);
        Assert.Equal("s3cret", DEConfig.ProxyPassword);
        // Cleared again so that no later test sees this connection.
        Startup.connection = null;
    }

    [Fact]
    public void TheConnectionDialogOpensWithItsAdvancedFieldsWhenAskedTo()
    {
        DEConfig.Init(Path.Combine(StandIn.Temp(), "SolraBex.ini"));
        using (var basic = new DatabaseForm(false))
        using (var advanced = new DatabaseForm(true))
        {
            basic.Show();
            advanced.Show();
            // Passing true opens the dialog already wide, with the advanced panel visible.
            Assert.True(advanced.Width > basic.Width);
            Assert.True(Control<Panel>(advanced, "pnlAdvanced").Visible);
        }
    }

    [Fact]
    public void TheProgressWindowIsUpdatedFromAnotherThread()
    {
        var form = new ProgressForm();
        var shown = new ManualResetEvent(false);
        form.Shown += (s, e) => shown.Set();
        // Application.Run gives the form its own UI thread. The wait for Shown ensures the handle
        // exists before the test thread calls into the form.
        var ui = new Thread(() => Application.Run(form));
        ui.Start();
        Assert.True(shown.WaitOne(10000));

        // These calls come from a thread other than the form's. The assertions right after them
        // need each update to be done when the call returns.
        form.SetProgressSettings(ProgressBarStyle.Continuous, 0, 200);
        form.RecordProgress("Downloading CPMain4.exe", 150);
        form.DisplayWaitMessage("Please wait");

        Assert.Equal(150, Control<ProgressBar>(form, "progressBar").Value);
        Assert.Equal(200, Control<ProgressBar>(form, "progressBar").Maximum);
        Assert.Equal("Downloading CPMain4.exe", Control<Label>(form, "lblStatus").Text);
        Assert.Equal("Please wait", Control<Label>(form, "label").Text);
        // Close has to run on the UI thread. Once it runs, Application.Run returns and the thread
        // ends within the Join timeout.
        form.Invoke((MethodInvoker)form.Close);
        Assert.True(ui.Join(10000));
    }
}
