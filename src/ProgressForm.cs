/*
 * Progress window for the update. Its public methods may be called from worker threads: each one
 * checks InvokeRequired and re-issues the same call through Invoke, so the control changes always
 * happen on the UI thread. SetProgressSettings chooses marquee or ranged mode, RecordProgress sets
 * the status text and bar value, and DisplayWaitMessage restyles the title label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolraBex.Startup {
    /// <summary>
    /// The form that comes up while the user is downloading the updates that SolraBex needs to run.
    /// </summary>
    public partial class ProgressForm : Form {

        //Constructor that invokes the Initial Component function. 
        public ProgressForm() {
            InitializeComponent();
        }

        /// <summary>
        /// This is a function to allow threads to update the style, min value and max value of the Progress bar.
        /// </summary>
        /// <param name="style"> Progress bar style </param>
        /// <param name="minValue"> Progress bar min value</param>
        /// <param name="MaxValue"> Progress bar max value</param>
        public void SetProgressSettings(ProgressBarStyle style, int minValue, int MaxValue) {
            // Invoke blocks the worker until the UI thread has run the same call; the return keeps
            // the body from also running on the worker thread.
            if (InvokeRequired) {
                //System.Windows.Forms.MethodInvoker - Represents a delegate
                //that can execute any method with a void return type and no parameters.
                Invoke(new MethodInvoker(() => { SetProgressSettings(style, minValue, MaxValue); }));
                return;
            }
            //Determine the Style of the progress bar
            progressBar.Style = style;

            //Determine the min and max values for the Progress Bar.
            //if the Progress Bar is set to marquee, we don't need to set min and max values.
            if (style != ProgressBarStyle.Marquee) {
                // Minimum and Maximum are skipped for Marquee, which animates without using a
                // value.
                progressBar.Minimum = minValue;
                progressBar.Maximum = MaxValue;
            }
        }

        /// <summary>
        /// This function will Update the Label, and the U/I Process bar depending on where the progress counter is.
        /// Updates the message and value of the progress bar on the UI
        /// </summary>
        /// <param name="message"> The value to set the message string to</param>
        /// <param name="value"> The number value to set the progress bar to</param>
        public void RecordProgress(string message, int value) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => { RecordProgress(message, value); }));
                return;
            }

            // A null message keeps the previous status text. value must lie between Minimum and
            // Maximum, or the ProgressBar throws ArgumentOutOfRangeException.
            if (message != null) {
                //sets the label on the Form
                lblStatus.Text = message;
            }

            //sets the progress bar value of the Form.
            progressBar.Value = value;

        }

        /// <summary>
        /// This function displays wait messages to the user
        /// </summary>
        /// <param name="message"> Message to display</param>
        public void DisplayWaitMessage(string message) {
            if (InvokeRequired) {
                //System.Windows.Forms.MethodInvoker - Represents a delegate
                //that can execute any method with a void return type and no parameters.
                Invoke(new MethodInvoker(() => { DisplayWaitMessage(message); }));
                return;
            }


            //Resets the wait Message Label's properties on the Form
            this.label.Font = new Font(this.Font.FontFamily, 9.75f, FontStyle.Bold);
            // Overwrites the title label in place with smaller bold red text; nothing in this
            // class restores the original style.
            this.label.ForeColor = Color.Red;
            this.label.Text = message;

        }

        protected override void Dispose(bool disposing) {
            // components belongs to the designer and stays null unless the designer adds any
            // components.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
