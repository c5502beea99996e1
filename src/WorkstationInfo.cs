/*
 * Builds a report of installed .NET Framework versions by reading fixed keys under
 * HKEY_LOCAL_MACHINE through RegistryUtil.GetValueEx, one check per version in ascending order.
 * Each detected version adds a version:service-pack entry to a list, and the list is joined with
 * pipes at the end, so entries appear in the order checked. The 4.0 entries always report service
 * pack 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace SolraBex.Startup
{
    public static class WorkstationInfo
    {
        /// <summary>
        /// Analyzes the registry for the version of the .NET framewerk that has been
        /// installed and returns a pipe delimited string according to the following 
        /// convention:
        /// 
        /// 1.0:SP
        /// 1.1:SP
        /// 2.0:SP
        /// 3.0:SP
        /// 3.5:SP
        /// 4.0-CLIENT:0
        /// 4.0-FULL:0
        /// 
        /// ex:  1.0:2|2.0:0|3.5:0
        /// 
        /// </summary>
        /// <returns>string:  a pipe delimited version of the .NET framework that are installed</returns>
        public static string GetDotNetVersionsInstalled()
        {
            List<string> vers = new List<string>();

            // KB 331693
            // 1.0
            string installComp = RegistryUtil.GetValueEx<string>(Registry.LocalMachine, "Software\\Microsoft\\Active Setup\\Installed Components\\{78705f0d-e8db-4b2d-8193-982bdda15ecd}", "Version", null);
            // Version 1.0 is read from a component version string rather than an Install flag. The
            // prefix is nine characters, so the one character after it is the service pack:
            // 1.0.3705.2 gives 1.0:2, and a non-digit leaves sp at 0 because TryParse sets it to 0
            // on failure.
            if ((installComp != null) && (installComp.StartsWith("1.0.3705.")))
            {
                int sp = 0;
                Int32.TryParse(installComp.Substring(9, 1), out sp);
                vers.Add(String.Format("1.0:{0}", sp));
            }

            // 1.1
            if (RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v1.1.4322", "Install", -1) == 1)
            {
                // Reached only when Install equals exactly 1, which the -1 default can never
                // match; SP defaults to 0, and the same pattern repeats for 2.0 and 3.5.
                int sp = RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v1.1.4322", "SP", 0);
                vers.Add(String.Format("1.1:{0}", sp));
            }

            // 2.0
            if (RegistryUtil.GetValueEx(Registry.LocalMachine, "Software\\Microsoft\\NET Framework Setup\\NDP\\v2.0.50727", "Install", -1) == 1)
            {
                int sp = RegistryUtil.GetValueEx(Registry.LocalMachine, "Software\\Microsoft\\NET Framework Setup\\NDP\\v2.0.50727", "SP", 0);
                vers.Add(String.Format("2.0:{0}", sp));
            }

            // 3.0
            int? val30 = null;

            // Version 3.0 has a second route: if Install isn't 1 but Setup\InstallSuccess is, it
            // is recorded with service pack 0; val30 stays null, and nothing is added, only when
            // neither value is 1.
            if (RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.0", "Install", -1) == 1)
            {
                int sp = RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.0", "SP", 0);
                val30 = sp;
            }
            else if (RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.0\\Setup", "InstallSuccess", -1) == 1)
            {
                val30 = 0;
            }

            if (val30 != null)
            {
                vers.Add(String.Format("3.0:{0}", val30.Value));
            }

            // 3.5
            if (RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.5", "Install", -1) == 1)
            {
                int sp = RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.5", "SP", 0);
                vers.Add(String.Format("3.5:{0}", sp));
            }

            // 4.0 - CLIENT
            // 4.0 - FULL
            if (RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Client", "Install", -1) == 1)
            {
                // .NET 4.0 Client is installed
                vers.Add("4.0-CLIENT:0");
            }

            if (RegistryUtil.GetValueEx(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Install", -1) == 1)
            {
                // .NET 4.0 Full is installed
                vers.Add("4.0-FULL:0");
            }

            // return "|" pipe delimited vesion string
            StringBuilder sb = new StringBuilder();
            // Separators go only between entries, e.g. 1.1:1|2.0:2|3.5:1; with no version detected
            // the result is an empty string.
            for (int i = 0; i < vers.Count; i++)
            {
                if (i > 0) { sb.Append('|'); }
                sb.Append(vers[i]);
            }
            return sb.ToString();
        }
    }
}
