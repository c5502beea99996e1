using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Answers the message boxes that the code under test opens on this process, recording their
/// captions, so that a test goes on instead of waiting for a click.
/// </summary>
public sealed class Dialogs : IDisposable
{
    readonly List<string> captions = new List<string>();
    readonly DialogResult answer;
    readonly Thread watcher;
    volatile bool stopped;

    public Dialogs(DialogResult answer = DialogResult.OK)
    {
        this.answer = answer;
        watcher = new Thread(watch) { IsBackground = true };
        watcher.Start();
    }

    public string[] Captions
    {
        get { lock (captions) { return captions.ToArray(); } }
    }

    void watch()
    {
        var answered = new HashSet<Form>();
        while (!stopped)
        {
            Form[] open;
            try { open = Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { continue; }
            foreach (Form box in open.Where(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && answered.Add(f)))
            {
                lock (captions) { captions.Add(box.Text); }
                box.BeginInvoke((MethodInvoker)(() => box.DialogResult = answer));
            }
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        stopped = true;
        watcher.Join();
    }
}
