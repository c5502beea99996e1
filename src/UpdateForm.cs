/*
 * Shows a progress dialog while a RetrieveUpdates instance, built from the connection's update
 * file list for the target version, downloads the files. OnLoad starts the work, and the progress
 * bar advances by each reported file's size against the total update size. The completed,
 * cancelled and failed handlers clear retrieveUpdates so that a later close does not ask for
 * confirmation. Closing while retrieveUpdates is still set asks the user and, on Yes, waits for
 * cancellation. Every close that is not vetoed raises updateFormClosed, which is how the caller
 * learns the dialog is finished.
 */
namespace SolraBex.Startup
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Form displayed with a progress bar while downloading updates from cpweb
    /// </summary>
    public class UpdateForm : Form
    {
        /// <summary>
        /// Stays non-null only while an update is running; OnClosing uses this to decide whether to
        /// ask before closing.
        /// </summary>
        private RetrieveUpdates retrieveUpdates = null;
        private Connection dbConnection = null;
        private VersionInfo targetVersionInfo = null;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label;

        /// <summary>
        /// Set to true only in Update_Complete, so cancelling, failing or being unable to build the
        /// file list all leave it false.
        /// </summary>
        public bool UpdateCompleted { get; private set; }

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.ForeColor = System.Drawing.Color.LimeGreen;
            this.progressBar.Location = new System.Drawing.Point(29, 128);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(256, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 4;
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(65)))), ((int)(((byte)(150)))));
            this.label.Location = new System.Drawing.Point(12, 9);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(296, 36);
            this.label.TabIndex = 3;
            this.label.Text = "Updating...";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::SolraBex.Startup.Properties.Resources.Software_Login_Screen_logo;
            this.pictureBox1.Location = new System.Drawing.Point(29, 48);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(256, 67);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // UpdateForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 166);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::SolraBex.Startup.Properties.Resources.cpwlogo_purple;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SolraBex Update";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

    
        private UpdateForm()
        {
            this.UpdateCompleted = false;            
        }

        /// <summary>
        /// Chains to the private constructor first, so UpdateCompleted is false before the controls
        /// are built.
        /// </summary>
        public UpdateForm(Connection conn, VersionInfo vi)
            : this()
        {
            InitializeComponent();
            this.dbConnection = conn;
            this.targetVersionInfo = vi;
        }

        /// <summary>
        /// when the form is loaded, begin updating
        /// </summary>
        /// <param name="e">Signals the beginning of the update process.</param>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);            
            // The update starts from load rather than from the constructor, so the progress bar
            // already exists and the form can close itself if setup fails.
            this.beginUpdating();
        }

        /// <summary>
        /// When closing the form it means cancelling the update
        /// </summary>
        /// <param name="ce">Determines the form closing event.  User may decide to cancel the progress bar and end the update process.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs ce)
        {
            // prompt user if retrieveUpdates is not null, otherwise don't bother
            if (retrieveUpdates != null)
            {
                DialogResult drChoice = MessageBox.Show("Are you sure you want to cancel the update?", "Cancel Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (drChoice == DialogResult.No)
                {
                    // Vetoes the close and keeps the update running.
                    ce.Cancel = true;
                }
                else
                {
                    // Blocks until RetrieveUpdates confirms it has cancelled, so the closed event
                    // below fires only after the work has stopped.
                    this.cancelUpdate();
                }
            }

            base.OnClosing(ce);

            // Raised only when no handler vetoed the close; Startup uses it to release the update
            // lock.
            if (!ce.Cancel)
            {
                if (this.updateFormClosed != null)
                {
                    this.updateFormClosed();
                }
            }
        }

        public event UpdateFormClosed updateFormClosed;
        
        /// <summary>
        /// Initialization of update process. Once updates are returned, sets up the progress bar
        /// </summary>
        private void beginUpdating()
        {
            this.progressBar.Value = 0;
            this.progressBar.Visible = true;
            this.retrieveUpdates = this.CreateAsyncUpdate();
            // Null means the file list could not be built; the form has already been asked to
            // close, so no progress maximum is set and nothing is started.
            if (this.retrieveUpdates == null)
                return;

            //Sets up the progress bar
            this.progressBar.Maximum = (int)this.retrieveUpdates.getTotalUpdateSize();
            //Runs begins to run the progress bar
            this.retrieveUpdates.Start();
        }

        /// <summary>
        /// Creates an instance of the RetrieveUpdates class, which retrieve the updates requested
        /// </summary>
        /// <returns>An instance in which updates are requested</returns>
        private RetrieveUpdates CreateAsyncUpdate()
        {
            RetrieveUpdates ru = null;

            try
            {
                // Exceptions from here or from building RetrieveUpdates are caught below;
                // retrieveUpdates is still null then, so closing does not prompt.
                var filesToRetrieve = this.dbConnection.getUpdateFiles(this.targetVersionInfo); 

                ru = new RetrieveUpdates(this, this.dbConnection, filesToRetrieve, this.targetVersionInfo);

                // The handlers are attached before Start is called, so no event is missed.
                ru.Completed += new EventHandler(this.Update_Complete);
                ru.Cancelled += new EventHandler(this.Update_Cancelled);
                ru.Progress += new RetrieveUpdates.UpdateEvent(this.Update_Progress);
                ru.Failed += new System.Threading.ThreadExceptionEventHandler(this.Update_Failed);
            }
            catch (Exception err)
            {
                new ErrorHandler().LogException("Error building a list of update files.", err);
                this.Close();
            }
            return ru;
        }

        /// <summary>
        /// Cancels the update, showing a waiting cursor until the cancellation has finished
        /// </summary>
        private void cancelUpdate()
        {
            this.Cursor = Cursors.WaitCursor;            
            this.retrieveUpdates.CancelAndWait();
            this.Cursor = Cursors.Default;            
        }

        private void Update_Progress(string text, UpdateFile file)
        {
            // Each event adds the file's size; for example, files of 300 and 700 bytes give a
            // maximum of 1000 and a value of 300 after the first file.
            this.progressBar.Value += (int)file.FileSize;
        }

        private void Update_Complete(Object sender, System.EventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            // Cleared before Close so that OnClosing skips the cancel prompt.
            this.retrieveUpdates = null;
            // Fills the bar even if the summed sizes fell short of the total.
            this.progressBar.Value = this.progressBar.Maximum;
            this.UpdateCompleted = true;
            this.Close();
        }

        private void Update_Cancelled(Object sender, System.EventArgs e)
        {
            var errorHandler = new ErrorHandler();
            errorHandler.WriteToBackingStore(string.Format("[{0}] Update cancelled by user.", DateTime.Now));
            // The form is not closed here.
            this.retrieveUpdates = null;
        }

        /// <summary>
        /// Update_Failed - Reports the failure and exits the application
        /// </summary>
        /// <param name="sender">Object that is reporting the failure</param>
        /// <param name="e">Exception data</param>
        private void Update_Failed(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Cleared first so that any close caused by the exit below does not ask about
            // cancelling.
            this.retrieveUpdates = null;

            MessageBox.Show(string.Format("The update failed with error: {0}", e.Exception.Message), "Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }

    }
}
