/*
 * Checks that ErrorHandler.LogException, called with false, shows no dialog and appends the
 * exception's type and message to ErrorLog.txt beside the assembly, which is deleted first.
 */
using System;
using System.IO;
using SolraBex.Startup;
using Xunit;

public class ErrorLogTests
{
    [Fact]
    public void ALoggedFailureIsAppendedToErrorLogBesideTheAssembly()
    {
        string log = Path.Combine(StandIn.Bin, "ErrorLog.txt");
        File.Delete(log);
        using (var dialogs = new Dialogs())
        {
            new ErrorHandler().LogException("Could not reach the service", new InvalidOperationException("refused"), false);
            Assert.Empty(dialogs.Captions);
        }
        Assert.Contains("System.InvalidOperationException: refused", File.ReadAllText(log));
    }
}
