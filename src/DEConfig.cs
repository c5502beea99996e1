using System;

namespace SolraBex.Startup
{
	/// <summary>
	/// NOTE: All writes to the object occur immediately to the backing ini file.  The values are read in by Init.
	/// </summary>
	public class DEConfig
	{
		/// <summary>
		/// All state is static and stays unset until Init runs; IniFileName and CanSaveSettings
		/// dereference iniFileMgr without a null check and fail before Init.
		/// </summary>
		private static IniFileMgr iniFileMgr;
		private static string     agencyName;
		private static string     webServiceLocation;
		private static string     proxyUri;
		private static string     proxyPort;
		private static string     proxyUserName;
		private static string     proxyPassword;
		private static bool       canSaveSettings  = true;
		private static bool       OAEP;
		private static bool       shortcutsCreated;
		private static bool       allUsersShortcutCreationAttempted;
		private static bool       allUsersShortcutsCreated;
		private static string[]   shortcutCreationList;
		private static bool       disableBackgroundDownloads;
		private static string     solraBexDotNet2Executable;
		private static string     solraBexDotNet4Executable;

		public static string IniFileName => DEConfig.iniFileMgr.IniFileName;

		/// <summary>
		/// Specifies the Agency Name of the current session.
		/// </summary>
		public static string AgencyName
		{
			get { return DEConfig.agencyName; }
			set
			{
				DEConfig.agencyName = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Database/AgencyName", value);
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Specifies the Web Service url of the current session.
		/// </summary>
		public static string WebServiceLocation
		{
			get { return DEConfig.webServiceLocation; }
			set
			{
				DEConfig.webServiceLocation = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Database/WebServiceLocation", value);
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Specifies the proxy uri of the current session.
		/// </summary>
		public static string ProxyUri
		{
			get { return DEConfig.proxyUri; }
			set
			{
				DEConfig.proxyUri = value;

				if (DEConfig.iniFileMgr != null)
				{
					try
					{
						// An empty proxy value removes the key instead of storing a blank one.
						// Errors while saving are swallowed, leaving the in-memory value set.
						if (DEConfig.proxyUri.Equals(""))
						{
							DEConfig.iniFileMgr.DeleteIniValue("Proxy/URI");
						}
						else
						{
							DEConfig.iniFileMgr.SetIniValue("Proxy/URI", value);
						}
						DEConfig.iniFileMgr.SaveIniFile();
					}
					catch {}
				}
			}
		}

		/// <summary>
		/// Specifies the Proxy port of the current session.
		/// </summary>
		public static string ProxyPort
		{
			get { return DEConfig.proxyPort; }
			set
			{
				DEConfig.proxyPort = value;

				if (DEConfig.iniFileMgr != null)
				{
					try
					{
						if (DEConfig.proxyPort.Equals(""))
						{
							DEConfig.iniFileMgr.DeleteIniValue("Proxy/Port");
						}
						else
						{
							DEConfig.iniFileMgr.SetIniValue("Proxy/Port", value);
						}
						DEConfig.iniFileMgr.SaveIniFile();
					}
					catch {}
				}
			}
		}

		/// <summary>
		/// Specifies the Proxy user of the current session.
		/// </summary>
		public static string ProxyUserName
		{
			get { return DEConfig.proxyUserName; }
			set
			{
				try
				{
					DEConfig.proxyUserName = value;
				}
				catch (Exception)
				{
					DEConfig.proxyUserName = string.Empty;
				}

				if (DEConfig.iniFileMgr != null)
				{
					try
					{
						if (DEConfig.proxyUserName == string.Empty)
						{
							DEConfig.iniFileMgr.DeleteIniValue("Proxy/UserName");
						}
						else
						{
							// EncryptString may update OAEP through the ref argument, so the flag
							// is written alongside each encrypted value for Init to decrypt with.
							DEConfig.iniFileMgr.SetIniValue("Proxy/UserName", Crypto.EncryptString(DEConfig.proxyUserName, ref DEConfig.OAEP));
							DEConfig.iniFileMgr.SetIniValue("Proxy/OAEP", DEConfig.OAEP.ToString());
						}
						DEConfig.iniFileMgr.SaveIniFile();
					}
					catch (Exception ex)
					{
						// Unlike the URI and port, credential save failures are rethrown wrapped;
						// the new value has already been kept in memory.
						throw new Exception("There was an error saving the proxy information.", ex);
					}
				}
			}
		}

		/// <summary>
		/// Specifies the Proxy password of the current session.
		/// </summary>
		public static string ProxyPassword
		{
			get { return DEConfig.proxyPassword; }
			set
			{
				try
				{
					DEConfig.proxyPassword = value;
				}
				catch (Exception)
				{
					DEConfig.proxyPassword = string.Empty;
				}

				if (DEConfig.iniFileMgr != null)
				{
					try
					{
						if (DEConfig.proxyPassword == string.Empty)
						{
							DEConfig.iniFileMgr.DeleteIniValue("Proxy/Password");
						}
						else
						{
							DEConfig.iniFileMgr.SetIniValue("Proxy/Password", Crypto.EncryptString(DEConfig.proxyPassword, ref DEConfig.OAEP));
							DEConfig.iniFileMgr.SetIniValue("Proxy/OAEP", DEConfig.OAEP.ToString());
						}
						DEConfig.iniFileMgr.SaveIniFile();
					}
					catch (Exception ex)
					{
						throw new Exception("There was an error saving the proxy information.", ex);
					}
				}
			}
		}

		/// <summary>
		/// Specifies whether or not shortcuts have been created on the user's desktop.
		/// </summary>
		public static bool ShortcutsCreated
		{
			get { return DEConfig.shortcutsCreated; }
			set
			{
				DEConfig.shortcutsCreated = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Startup/ShortcutsCreated", value.ToString());
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Specifies whether or not an attempt has been made to create the shortcuts on the
		/// All Users desktop.
		/// </summary>
		public static bool AllUsersShortcutCreationAttempted
		{
			get { return DEConfig.allUsersShortcutCreationAttempted; }
			set
			{
				DEConfig.allUsersShortcutCreationAttempted = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Startup/AllUsersShortcutCreationAttempted", value.ToString());
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Specifies whether or not the startup shortcut has been successfully created on the All Users desktop.
		/// </summary>
		public static bool AllUsersShortcutsCreated
		{
			get { return DEConfig.allUsersShortcutsCreated; }
			set
			{
				DEConfig.allUsersShortcutsCreated = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Startup/AllUsersShortcutsCreated", value.ToString());
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Stores the list of the shortcuts to be created.
		/// </summary>
		public static string[] ShortcutCreationList
		{
			get { return DEConfig.shortcutCreationList; }
			set
			{
				DEConfig.shortcutCreationList = value;

				if (DEConfig.iniFileMgr != null)
				{
					// string.Join throws on a null array, after the field has already been
					// replaced.
					DEConfig.iniFileMgr.SetIniValue("Startup/ShortcutCreationList", string.Join(",", value));
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Determines whether or background downloads of the required application files is to be disabled
		/// until the required files are downloaded.
		/// </summary>
		public static bool DisableBackgroundDownloads
		{
			get { return DEConfig.disableBackgroundDownloads; }
			// Held in memory only and never written back to the ini file.
			set { DEConfig.disableBackgroundDownloads = value; }
		}

		/// <summary>
		/// Specifies whether or not the Config objects settings (AgencyName, WebServiceLocation, proxy settings)
		/// will be saved to the backing ini file.
		/// </summary>
		public static bool CanSaveSettings
		{
			get
			{
				return DEConfig.canSaveSettings;
			}
			set
			{
				DEConfig.canSaveSettings = value;

				// Turn off all writes to the ini file at the IniFileMgr level if we're not saving settings.
				if (!value)
				{
					// Switching off is one-way at the ini level: setting true later does not turn
					// persistence back on.
					DEConfig.iniFileMgr.PersistIniSettings = false;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the .NET 2 executable to be run when the user launches the application shortcut on their desktop.
		/// </summary>
		public static string SolraBexDotNet2Executable
		{
			get { return DEConfig.solraBexDotNet2Executable; }
			set
			{
				DEConfig.solraBexDotNet2Executable = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Application/SolraBexDotNet2Executable", value);
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Gets/Sets the .NET 4 executable to be run when the user launches the application shortcut on their desktop.
		/// </summary>
		public static string SolraBexDotNet4Executable
		{
			get { return DEConfig.solraBexDotNet4Executable; }
			set
			{
				DEConfig.solraBexDotNet4Executable = value;

				if (DEConfig.iniFileMgr != null)
				{
					DEConfig.iniFileMgr.SetIniValue("Application/SolraBexDotNet4Executable", value);
					DEConfig.iniFileMgr.SaveIniFile();
				}
			}
		}

		/// <summary>
		/// Reads in all the ini values from the backing ini file.
		/// </summary>
		public static void Init(string iniPath)
		{
			DEConfig.iniFileMgr = new IniFileMgr();
			DEConfig.iniFileMgr.OpenIniFile(iniPath, "SolraBex");

			// Missing keys fall back to these defaults, so every string field is non-null after
			// Init apart from what IniFileMgr itself returns.
			DEConfig.agencyName                       = DEConfig.iniFileMgr.GetIniValue     ("Database/AgencyName",                             string.Empty);
			DEConfig.webServiceLocation               = DEConfig.iniFileMgr.GetIniValue     ("Database/WebServiceLocation",                     "https://www.vendor.example/Services/BaseService/Service.asmx");
			// OAEP must be read before the credentials because DecryptString takes it by ref and
			// may change it. A missing key counts as true; any value other than "true", in any
			// case, counts as false.
			DEConfig.OAEP                             = string.Compare(DEConfig.iniFileMgr.GetIniValue("Proxy/OAEP", "true"), "true", true) == 0;
			DEConfig.proxyUri                         = DEConfig.iniFileMgr.GetIniValue     ("Proxy/URI",                                       string.Empty);
			DEConfig.proxyPort                        = DEConfig.iniFileMgr.GetIniValue     ("Proxy/Port",                                      string.Empty);
			DEConfig.proxyUserName                    = Crypto.DecryptString(DEConfig.iniFileMgr.GetIniValue("Proxy/UserName", string.Empty), ref DEConfig.OAEP);
			DEConfig.proxyPassword                    = Crypto.DecryptString(DEConfig.iniFileMgr.GetIniValue("Proxy/Password", string.Empty), ref DEConfig.OAEP);
			DEConfig.shortcutsCreated                 = (DEConfig.iniFileMgr.GetIniValue    ("Startup/ShortcutsCreated",                        "false")).ToLower().Equals("true");
			DEConfig.allUsersShortcutCreationAttempted= (DEConfig.iniFileMgr.GetIniValue    ("Startup/AllUsersShortcutCreationAttempted",       "false")).ToLower().Equals("true");
			DEConfig.allUsersShortcutsCreated         = (DEConfig.iniFileMgr.GetIniValue    ("Startup/AllUsersShortcutsCreated",                "false")).ToLower().Equals("true");
			// An empty list splits into one empty entry, never a zero-length array.
			DEConfig.shortcutCreationList             = DEConfig.iniFileMgr.GetIniValue     ("Startup/ShortcutCreationList",                    string.Empty).Split(',');
			// Only an exact "true", ignoring case, turns a flag on; any other text reads as false.
			DEConfig.disableBackgroundDownloads       = (DEConfig.iniFileMgr.GetIniValue    ("Startup/DisableBackgroundDownloads",              "false")).ToLower().Equals("true");
			DEConfig.solraBexDotNet2Executable       = DEConfig.iniFileMgr.GetIniValue     ("Application/SolraBexDotNet2Executable",       string.Empty);
			DEConfig.solraBexDotNet4Executable       = DEConfig.iniFileMgr.GetIniValue     ("Application/SolraBexDotNet4Executable",       string.Empty);
		}

		/// <summary>
		/// Returns false when Init has not run, otherwise whatever IniFileMgr reports.
		/// </summary>
		public static bool SaveIniFile()
		{
			bool wasWritten = false;

			if (DEConfig.iniFileMgr != null)
			{
				wasWritten = DEConfig.iniFileMgr.SaveIniFile();
			}
				
			return wasWritten;
		}
	}
}
