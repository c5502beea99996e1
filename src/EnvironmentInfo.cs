/*
 * Gathers diagnostic text about the machine for error reports. The constructor captures names,
 * versions, the current directory, the assembly name and the processor variables once.
 * SystemDetails formats those values, reads the working set fresh on every call and adds WMI
 * queries for disks and the operating system. Each WMI section is built in its own buffer and
 * appended only when it finishes, so a failure replaces that whole section with one error line and
 * leaves the rest intact.
 */
using System;
using System.Management;
using System.Reflection;
using System.Text;

namespace SolraBex.Startup
{
    /// <summary>
    /// This class is a wrapper around the Environment class.  It collects a lot of 
    /// information about the current environment and builds a properly formatted
    /// representation.  The system details String is very useful for catch all cases.
    /// </summary>
    public class EnvironmentInfo
    {
        private readonly String machineName;
        private readonly String userName;
        private readonly String osVersion;
        private readonly String clrVersion;
        private readonly String currentDirectory;
        private readonly String currentAssembly;
        private readonly String processor;

        public EnvironmentInfo()
        {
            // All the fields are assigned in order inside one try. If one lookup throws, the
            // fields before it keep their values and the rest stay null, and AppendFormat later
            // prints those nulls as empty text.
            try
            {
                this.machineName = Environment.MachineName;
                this.userName = Environment.UserName;
                this.osVersion = Environment.OSVersion.ToString();
                this.clrVersion = Environment.Version.ToString();
                this.currentDirectory = Environment.CurrentDirectory;
                this.currentAssembly = Assembly.GetExecutingAssembly().FullName;
                // Missing environment variables give null and show as blanks between the dashes,
                // for example " -  -  - " when none are set.
                this.processor = String.Format("{0} - {1} - {2} - {3}", Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"),
                                                                        Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"),
                                                                        Environment.GetEnvironmentVariable("PROCESSOR_LEVEL"),
                                                                        Environment.GetEnvironmentVariable("PROCESSOR_REVISION"));
            }
            catch { }
        }

        public String SystemDetails
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                String NewLine = Environment.NewLine;
                // Argument {4} is the newline and is used for both line breaks, so each pair of
                // labels sits on its own line.
                sb.AppendFormat("Machine Name: {0}      UserName: {1}{4}OS Version: {2}      CLR Version: {3}{4}",
                                machineName,
                                userName,
                                osVersion,
                                clrVersion,
                                NewLine);
                // Environment.WorkingSet is read here rather than in the constructor, so the
                // memory figure is taken at the moment the details are requested.
                sb.AppendFormat("Current Dir: {0}{4}Current Assembly: {1}{4}Physical Memory Usage: {2}{4}Processor: {3}{4}",
                                currentDirectory,
                                currentAssembly,
                                Environment.WorkingSet,
                                processor,
                                NewLine);
                try
                {   // local disk information
                    StringBuilder disk = new StringBuilder();
                    ManagementClass diskClass = new ManagementClass("Win32_LogicalDisk");
                    foreach (ManagementObject disk_properties in diskClass.GetInstances())
                    {
                        // The unboxing cast needs DriveType to arrive as a uint. Any other type
                        // throws, and the whole disk section is replaced by the error line below.
                        if ((uint)disk_properties.Properties["DriveType"].Value == 3)
                        {
                            disk.AppendFormat("Drive {0}   Size: {1}     Free Space: {2}{3}",
                                disk_properties.Properties["Name"].Value,
                                disk_properties.Properties["Size"].Value,
                                disk_properties.Properties["FreeSpace"].Value,
                                NewLine);
                            // A disk that does not report its quota state (null) is not marked.
                            if (disk_properties.Properties["QuotasDisabled"].Value is false)
                            {
                                disk.AppendFormat("Quotas Enabled{0}", NewLine);
                            }
                        }
                    }
                    // The disk text is appended only after the loop, so a failure partway through
                    // also loses the drives already listed, not just the failing one.
                    sb.Append(disk.ToString());
                }
                catch
                {
                    sb.AppendFormat("Error getting Disk space.{0}", NewLine);
                }
                try
                {   // operating system properties
                    StringBuilder os = new StringBuilder();
                    ManagementClass osClass = new ManagementClass("Win32_OperatingSystem");
                    // One block of lines is written for each returned operating system instance.
                    // The values are printed as WMI returns them, with no unit conversion.
                    foreach (ManagementObject os_properties in osClass.GetInstances())
                    {
                        os.AppendFormat("FreeVirtualMemory: {0}     TotalVirtualMemory: {1}{2}", os_properties.Properties["FreeVirtualMemory"].Value,
                                                                              os_properties.Properties["TotalVirtualMemorySize"].Value, NewLine);
                        os.AppendFormat("FreePhysicalMemory: {0}     TotalVisibleMemory: {1}{2}", os_properties.Properties["FreePhysicalMemory"].Value,
                                                                              os_properties.Properties["TotalVisibleMemorySize"].Value, NewLine);
                        os.AppendFormat("MaxProcessMemorySize: {0}{1}", os_properties.Properties["MaxProcessMemorySize"].Value, NewLine);
                        // Null service pack values print as a bare "." because AppendFormat
                        // renders null arguments as empty.
                        os.AppendFormat("ServicePackVersion: {0}.{1}{2}", os_properties.Properties["ServicePackMajorVersion"].Value,
                                                                              os_properties.Properties["ServicePackMinorVersion"].Value, NewLine);
                        os.AppendFormat("BuildNumber: {0}{1}", os_properties.Properties["BuildNumber"].Value, NewLine);
                    }
                    sb.Append(os.ToString());
                }
                catch
                {
                    sb.AppendFormat("Error getting extended OS information.{0}", NewLine);
                }

                return sb.ToString();
            }
        }
    }
}
