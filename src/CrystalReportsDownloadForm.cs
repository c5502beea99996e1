/*
 * A fixed-size warning dialog whose link label opens CrystalReportsUrl through Process.Start,
 * which hands the string to the shell's default handler. OK closes the dialog with
 * DialogResult.OK. The parameterless constructor leaves the URL null, so only the other
 * constructor gives the link a target.
 */
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

namespace SolraBex.Startup {
    /// <summary>
    /// Warning form that is shown to users if SolraBex couldn't install the prerequisite Crystal Reports files
    /// due to lack of administrative privileges and gives the user the option to download Crystal Reports
    /// manually
    /// </summary>
    public partial class CrystalReportsDownloadForm : Form {
        private string CrystalReportsUrl { get; set; }

        public CrystalReportsDownloadForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Instantiate a CrystalReportsDownloadForm object with the download URL for Crystal Reports
        /// </summary>
        /// <param name="crystalReportsUrl">The URL to download Crystal Reports from</param>
        public CrystalReportsDownloadForm(string crystalReportsUrl) {
            // Only the link handler reads the stored URL.
            this.CrystalReportsUrl = crystalReportsUrl;
            InitializeComponent();
        }

        private void lnkCrystalReports_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Marks the link as visited so that it is drawn in the visited-link colour.
            this.lnkCrystalReports.LinkVisited = true;
            System.Diagnostics.Process.Start(this.CrystalReportsUrl);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }
    }
}
