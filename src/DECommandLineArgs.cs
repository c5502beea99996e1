/*
 * Parses startup arguments of the form -Name:value and bare switches into properties, then
 * rebuilds an argument string for a launched process from them plus a Connection's settings. The
 * constructor does all parsing once; getCPMainArgs and GetOriginalArgs only read the stored
 * results.
 */
using System;

namespace SolraBex.Startup
{
	public class DECommandLineArgs
	{
		private readonly string   archiveName        = string.Empty;
		private readonly string   agencyName         = string.Empty;
		private readonly string   webServiceLocation = string.Empty;
		private readonly string[] args;
		private readonly bool     argsPassedIn;
		private readonly bool     skipStartupUpdate;
		private          bool     skipLaunch;

		public bool ArgsPassedIn     => argsPassedIn;
		public string ArchiveName    => this.archiveName;
	    public bool SkipStartupUpdate => this.skipStartupUpdate;
	    public string AgencyName      => this.agencyName;
	    public string WebServiceLocation => this.webServiceLocation;

	    /// <summary>
	    /// args must not be null: the switch checks go through Array.IndexOf, which throws on a
	    /// null array, even though getArgValue accepts one.
	    /// </summary>
	    public DECommandLineArgs(string[] args)
		{
			this.args = args;

			var archiveName = getArgValue(args, "ArchiveName");
			this.skipLaunch 			= isStringInStringArray(args, "-skiplaunch");
			this.skipStartupUpdate  	= isStringInStringArray(args, "-skipstartupupdate");
			this.agencyName = getArgValue(args, "AgencyName");
			this.webServiceLocation = getArgValue(args, "WebServiceLocation");

			// True when any of the three named values was given; switches alone do not count. For
			// {"-AgencyName:Foo"} it is true while ArchiveName stays empty.
			this.argsPassedIn = (archiveName.Length > 0 || this.agencyName.Trim().Length > 0 || this.webServiceLocation.Trim().Length > 0);

			if (archiveName.Length > 0)
			{
				this.archiveName = archiveName;
			}
		}

		public bool SkipLaunch
		{
			get { return this.skipLaunch; }
			set { this.skipLaunch = value; }
		}

		/// <summary>
		/// Exact, case-sensitive match, so "-SkipLaunch" is not found.
		/// </summary>
		private bool isStringInStringArray(string[] strs, string targetStr)
		{
			return Array.IndexOf(strs, targetStr) >= 0;
		}

		/// <summary>
		/// Takes the first argument containing argName anywhere and strips the "-argName:" prefix;
		/// if that prefix is absent the whole trimmed argument is returned, and no match gives an
		/// empty string.
		/// </summary>
		private string getArgValue(string[] args, string argName)
		{
			string val = "";
			if (args != null)
				foreach (string arg in args)
					if (arg.IndexOf(argName) >= 0)
					{
						val = arg.Replace("-" + argName + ":", "").Trim();
						break;
					}

			return val;
		}

		/// <summary>
		/// Returns a string containing the command line paramaters provided to DatabaseExport
		/// by the user along with any DatabaseExport application parameters in their original form
		/// </summary>
		/// <returns></returns>
		public virtual string getCPMainArgs(Connection conn)
		{
			string args = "";

			if (conn != null && conn.VersionWebServiceURI != null)
			{
				args += " -WebServiceVersionURL:" + conn.VersionWebServiceURI;
			}

			if (this.AgencyName != null && this.AgencyName.Trim().Length > 0)
			{
				args += " -AgencyName:" + this.AgencyName;
			}

			if (this.WebServiceLocation != null && this.WebServiceLocation.Trim().Length > 0)
			{
				args += " -WebServiceLocation:" + this.WebServiceLocation;
			}

			// Tied to ArgsPassedIn, not to ArchiveName, so args {"-AgencyName:Foo"} with a null
			// conn yield " -AgencyName:Foo -ArchiveName: -noupdate ".
			if (this.ArgsPassedIn)
			{
				args += " -ArchiveName:" + this.ArchiveName;
			}

			if (conn != null && conn.IsStartupUpdateable)
			{
				args += " -updatestartup";
			}
			else
			{
				args += " -noupdate ";
			}

			return args;
		}

		/// <summary>
		/// Returns the original command line parameters joined into a single space-separated string
		/// </summary>
		/// <returns></returns>
		public string GetOriginalArgs()
		{
			return String.Join(" ", this.args);
		}
    }
}
