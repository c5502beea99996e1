/*
 * Dialog that collects an agency name, web service location and proxy settings, tests them by
 * building a Connection, and reports the outcome through DialogResult and ConnectionValid. Fields
 * are prefilled from Startup.connection when one exists, otherwise from DEConfig. Pressing Connect
 * stores a new Connection in Startup.connection and closes with OK if the test passes or the user
 * chooses to keep failing values. The Advanced link shows the proxy panel and switches the form
 * between two widths captured at construction.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Resources;

namespace SolraBex.Startup
{
	public class DatabaseForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox txtAgencyName;
		private System.Windows.Forms.GroupBox grpProxy;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.Label lblUri;
		private System.Windows.Forms.TextBox txtUri;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Panel pnlAdvanced;
		private System.Windows.Forms.Label lblWebServiceLocation;
		private System.Windows.Forms.TextBox txtWebServiceLocation;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.LinkLabel lnkToggleAdvanced;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Label lblAgencyName;
		private System.Windows.Forms.Label lblFutureStartupMessage;
		private System.Windows.Forms.Label lblCopyright;
		/// <summary>
		/// Set only by btnOK_Click; false until Connect is pressed, and also false when the user
		/// keeps values that failed the test.
		/// </summary>
		private bool connectionValid = false;
		private int _fullWidth = 0;
		/// <summary>
		/// pnlMain sits at x=12 with width 237, so this is 249 + 12 = 261, a width that ends one
		/// left margin past the main panel and leaves the advanced panel at x=275 outside the form.
		/// </summary>
		private int _contractedWidth = 0;

		public bool ConnectionValid
		{
			get { return connectionValid; }
		}

		/// <summary>
		/// Loads any textboxes that need to be loaded from the ini file
		/// </summary>
		private void loadDefaults()
		{
			// Either use the ini file, or the Connection object if it exists (in which
			// case the user is trying to change the database form after an invalid
			// connection attempt.)
			if (Startup.connection != null)
			{
				// Reads back the values from the previous attempt, since validateConnection
				// replaces Startup.connection even when its test fails.
				Connection conn = Startup.connection;

				txtWebServiceLocation.Text = conn.BaseWebServiceURI;
				txtAgencyName.Text = conn.AgencyName;
				txtUri.Text = conn.WebProxy.Uri;
				txtPort.Text = conn.WebProxy.Port;
				txtUsername.Text = conn.WebProxy.User;
				txtPassword.Text = conn.WebProxy.Password;
			}
			else
			{
				txtWebServiceLocation.Text = DEConfig.WebServiceLocation;
				txtAgencyName.Text = DEConfig.AgencyName;
				txtUri.Text = DEConfig.ProxyUri;
				txtPort.Text = DEConfig.ProxyPort;
				txtUsername.Text = DEConfig.ProxyUserName;
				txtPassword.Text = DEConfig.ProxyPassword;
			}
		}

		public DatabaseForm(bool displayAdvancedOptionsOnLoad)
		{
			InitializeComponent();
			this.lblCopyright.Text = "© Copyright " + DateTime.Now.ToString("yyyy") + ".\r\nSolraBex Software.  All Rights Reserved.";
			this.lblCopyright.TextAlign = ContentAlignment.MiddleCenter;

			// Captured after InitializeComponent and before enableAdvancedOptions changes Width,
			// so _fullWidth holds the designer width rather than a contracted one.
			this._fullWidth = this.Width;
			this._contractedWidth = pnlMain.Right + pnlMain.Left;

			this.enableAdvancedOptions(displayAdvancedOptionsOnLoad);

			this.loadDefaults();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlAdvanced = new System.Windows.Forms.Panel();
			this.lblWebServiceLocation = new System.Windows.Forms.Label();
			this.grpProxy = new System.Windows.Forms.GroupBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.txtUri = new System.Windows.Forms.TextBox();
			this.lblUri = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.lblPort = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtWebServiceLocation = new System.Windows.Forms.TextBox();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lblFutureStartupMessage = new System.Windows.Forms.Label();
			this.lblAgencyName = new System.Windows.Forms.Label();
			this.lnkToggleAdvanced = new System.Windows.Forms.LinkLabel();
			this.txtAgencyName = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.pnlAdvanced.SuspendLayout();
			this.grpProxy.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.btnOK.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(166, 206, 255);
			this.btnOK.FlatAppearance.BorderSize = 0;
			this.btnOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(166, 206, 255);
			this.btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(43, 138, 255);
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOK.ForeColor = System.Drawing.Color.White;
			this.btnOK.Location = new System.Drawing.Point(41, 125);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 21);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "Connect";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnExit
			// 
			this.btnExit.BackColor = System.Drawing.Color.Transparent;
			this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnExit.FlatAppearance.BorderSize = 0;
			this.btnExit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(204, 245, 255);
			this.btnExit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(154, 211, 250);
			this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnExit.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnExit.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.btnExit.Location = new System.Drawing.Point(761, 3);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(21, 19);
			this.btnExit.TabIndex = 6;
			this.btnExit.TabStop = false;
			this.btnExit.Text = "X";
			this.btnExit.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.btnExit.UseVisualStyleBackColor = false;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Window;
			this.panel1.Controls.Add(this.pnlAdvanced);
			this.panel1.Controls.Add(this.pnlMain);
			this.panel1.Controls.Add(this.btnExit);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(766, 241);
			this.panel1.TabIndex = 0;
			// 
			// pnlAdvanced
			// 
			this.pnlAdvanced.BackColor = System.Drawing.SystemColors.Window;
			this.pnlAdvanced.Controls.Add(this.lblWebServiceLocation);
			this.pnlAdvanced.Controls.Add(this.grpProxy);
			this.pnlAdvanced.Controls.Add(this.txtWebServiceLocation);
			this.pnlAdvanced.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.pnlAdvanced.Location = new System.Drawing.Point(275, 114);
			this.pnlAdvanced.Name = "pnlAdvanced";
			this.pnlAdvanced.Size = new System.Drawing.Size(466, 115);
			this.pnlAdvanced.TabIndex = 1;
			this.pnlAdvanced.Visible = false;
			// 
			// lblWebServiceLocation
			// 
			this.lblWebServiceLocation.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblWebServiceLocation.Location = new System.Drawing.Point(8, 7);
			this.lblWebServiceLocation.Name = "lblWebServiceLocation";
			this.lblWebServiceLocation.Size = new System.Drawing.Size(120, 13);
			this.lblWebServiceLocation.TabIndex = 0;
			this.lblWebServiceLocation.Text = "Web Service Location";
			// 
			// grpProxy
			// 
			this.grpProxy.BackColor = System.Drawing.Color.Transparent;
			this.grpProxy.Controls.Add(this.txtPassword);
			this.grpProxy.Controls.Add(this.txtPort);
			this.grpProxy.Controls.Add(this.txtUsername);
			this.grpProxy.Controls.Add(this.txtUri);
			this.grpProxy.Controls.Add(this.lblUri);
			this.grpProxy.Controls.Add(this.lblUsername);
			this.grpProxy.Controls.Add(this.lblPort);
			this.grpProxy.Controls.Add(this.lblPassword);
			this.grpProxy.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.grpProxy.Location = new System.Drawing.Point(8, 29);
			this.grpProxy.Name = "grpProxy";
			this.grpProxy.Size = new System.Drawing.Size(448, 80);
			this.grpProxy.TabIndex = 2;
			this.grpProxy.TabStop = false;
			this.grpProxy.Text = "Proxy Information";
			// 
			// txtPassword
			// 
			this.txtPassword.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.txtPassword.Location = new System.Drawing.Point(298, 48);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(138, 20);
			this.txtPassword.TabIndex = 7;
			// 
			// txtPort
			// 
			this.txtPort.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.txtPort.Location = new System.Drawing.Point(386, 20);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(50, 20);
			this.txtPort.TabIndex = 3;
			// 
			// txtUsername
			// 
			this.txtUsername.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.txtUsername.Location = new System.Drawing.Point(74, 48);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(158, 20);
			this.txtUsername.TabIndex = 5;
			// 
			// txtUri
			// 
			this.txtUri.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.txtUri.Location = new System.Drawing.Point(52, 20);
			this.txtUri.Name = "txtUri";
			this.txtUri.Size = new System.Drawing.Size(292, 20);
			this.txtUri.TabIndex = 1;
			// 
			// lblUri
			// 
			this.lblUri.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblUri.Location = new System.Drawing.Point(8, 24);
			this.lblUri.Name = "lblUri";
			this.lblUri.Size = new System.Drawing.Size(42, 13);
			this.lblUri.TabIndex = 0;
			this.lblUri.Text = "URI";
			// 
			// lblUsername
			// 
			this.lblUsername.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblUsername.Location = new System.Drawing.Point(8, 52);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(64, 13);
			this.lblUsername.TabIndex = 4;
			this.lblUsername.Text = "User Name";
			// 
			// lblPort
			// 
			this.lblPort.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblPort.Location = new System.Drawing.Point(358, 24);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(28, 13);
			this.lblPort.TabIndex = 2;
			this.lblPort.Text = "Port";
			// 
			// lblPassword
			// 
			this.lblPassword.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblPassword.Location = new System.Drawing.Point(238, 52);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(58, 13);
			this.lblPassword.TabIndex = 6;
			this.lblPassword.Text = "Password";
			// 
			// txtWebServiceLocation
			// 
			this.txtWebServiceLocation.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.txtWebServiceLocation.Location = new System.Drawing.Point(128, 3);
			this.txtWebServiceLocation.Name = "txtWebServiceLocation";
			this.txtWebServiceLocation.Size = new System.Drawing.Size(328, 20);
			this.txtWebServiceLocation.TabIndex = 1;
			// 
			// pnlMain
			// 
			this.pnlMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlMain.Controls.Add(this.lblCopyright);
			this.pnlMain.Controls.Add(this.lblFutureStartupMessage);
			this.pnlMain.Controls.Add(this.lblAgencyName);
			this.pnlMain.Controls.Add(this.lnkToggleAdvanced);
			this.pnlMain.Controls.Add(this.txtAgencyName);
			this.pnlMain.Controls.Add(this.btnOK);
			this.pnlMain.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.pnlMain.Location = new System.Drawing.Point(12, 12);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(237, 217);
			this.pnlMain.TabIndex = 0;
			// 
			// lblCopyright
			// 
			this.lblCopyright.BackColor = System.Drawing.Color.Transparent;
			this.lblCopyright.ForeColor = System.Drawing.Color.FromArgb(130, 130, 130);
			this.lblCopyright.Location = new System.Drawing.Point(4, 177);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(229, 26);
			this.lblCopyright.TabIndex = 5;
			// 
			// lblFutureStartupMessage
			// 
			this.lblFutureStartupMessage.BackColor = System.Drawing.Color.Transparent;
			this.lblFutureStartupMessage.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblFutureStartupMessage.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblFutureStartupMessage.Location = new System.Drawing.Point(7, 76);
			this.lblFutureStartupMessage.Name = "lblFutureStartupMessage";
			this.lblFutureStartupMessage.Size = new System.Drawing.Size(226, 32);
			this.lblFutureStartupMessage.TabIndex = 2;
			this.lblFutureStartupMessage.Text = "Start future sessions using the\r\nshortcut on your desktop.";
			// 
			// lblAgencyName
			// 
			this.lblAgencyName.BackColor = System.Drawing.Color.Transparent;
			this.lblAgencyName.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblAgencyName.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lblAgencyName.Location = new System.Drawing.Point(3, 18);
			this.lblAgencyName.Name = "lblAgencyName";
			this.lblAgencyName.Size = new System.Drawing.Size(230, 23);
			this.lblAgencyName.TabIndex = 0;
			this.lblAgencyName.Text = "Agency ID";
			this.lblAgencyName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lnkToggleAdvanced
			// 
			this.lnkToggleAdvanced.ActiveLinkColor = System.Drawing.Color.Gray;
			this.lnkToggleAdvanced.BackColor = System.Drawing.SystemColors.Window;
			this.lnkToggleAdvanced.DisabledLinkColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lnkToggleAdvanced.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lnkToggleAdvanced.LinkColor = System.Drawing.Color.FromArgb(87, 65, 150);
			this.lnkToggleAdvanced.Location = new System.Drawing.Point(140, 129);
			this.lnkToggleAdvanced.Name = "lnkToggleAdvanced";
			this.lnkToggleAdvanced.Size = new System.Drawing.Size(61, 13);
			this.lnkToggleAdvanced.TabIndex = 4;
			this.lnkToggleAdvanced.TabStop = true;
			this.lnkToggleAdvanced.Text = "Advanced";
			this.lnkToggleAdvanced.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkToggleAdvanced_LinkClicked);
			// 
			// txtAgencyName
			// 
			this.txtAgencyName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtAgencyName.ForeColor = System.Drawing.Color.Gray;
			this.txtAgencyName.Location = new System.Drawing.Point(41, 44);
			this.txtAgencyName.Name = "txtAgencyName";
			this.txtAgencyName.Size = new System.Drawing.Size(154, 20);
			this.txtAgencyName.TabIndex = 1;
			// 
			// DatabaseForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnExit;
			this.ClientSize = new System.Drawing.Size(766, 241);
			this.Controls.Add(this.panel1);
			this.Icon = global::SolraBex.Startup.Properties.Resources.cpwlogo_purple;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DatabaseForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SolraBex Database Information";
			this.panel1.ResumeLayout(false);
			this.pnlAdvanced.ResumeLayout(false);
			this.pnlAdvanced.PerformLayout();
			this.grpProxy.ResumeLayout(false);
			this.grpProxy.PerformLayout();
			this.pnlMain.ResumeLayout(false);
			this.pnlMain.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private bool validateConnection()
		{
			bool valid = false;

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				string serviceUrl = DEConfig.WebServiceLocation;

				// A blank field falls back to the ini value; every field except the password is
				// trimmed.
				if (this.txtWebServiceLocation.Text.Trim().Length > 0)
				{
					serviceUrl = this.txtWebServiceLocation.Text.Trim();
				}

				Startup.connection = new Connection(serviceUrl,
					this.txtAgencyName.Text.Trim(),
					null,
					true,
					this.txtUri.Text.Trim(),
					this.txtPort.Text.Trim(),
					this.txtUsername.Text.Trim(),
					this.txtPassword.Text
					);

				valid = Startup.connection.TestConnection();
			}
			catch(Exception ex)
			{
				// Any exception from building or testing the connection is logged and counts as
				// invalid; the finally block restores the cursor either way.
				new ErrorHandler().LogException("Error connecting to the database", ex, false);
				valid = false;
			}
			finally
			
			{
				Cursor.Current = Cursors.Default;
			}

			return valid;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// An agency name of only spaces is rejected as empty, since it is trimmed when used.
			if (this.txtAgencyName.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Agency Name is required.", "Invalid Data Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.txtAgencyName.Focus();
				return;
			}

			this.connectionValid = this.validateConnection();

			if (ConnectionValid == false)
			{
				DialogResult result = MessageBox.Show(this, "The connection to the database failed.\n\nAre you sure you want to keep these values?", "Database Connection Failed", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				// Setting DialogResult closes the modal form; on No it stays None, so the dialog
				// remains open for edits.
				if (result.Equals(DialogResult.Yes))
				{
					this.DialogResult = DialogResult.OK;
				}
			}
			else
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		private void lnkToggleAdvanced_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.enableAdvancedOptions(!pnlAdvanced.Visible);
		}

		private void enableAdvancedOptions(bool enabled)
		{
			this.pnlAdvanced.Visible = enabled;
			this.lnkToggleAdvanced.Text = enabled ? "Basic" : "Advanced";
			// Width follows the requested state: the panel's Visible reads false until the form is shown.
			this.Width = enabled ? this._fullWidth : this._contractedWidth;
		}
	}
}
