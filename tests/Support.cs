using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DYMO.DLS;
using DYMO.DLS.Runtime;
using VelreVio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Setup shared by the tests: a saved configuration, printers, job folder and the UI driver.</summary>
static class Host
{
    public static string NewAddinName()
    {
        return "Test " + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    /// <summary>Writes the configuration a user makes once in the (WPF) configuration dialog.</summary>
    public static VelreVioConfiguration Configure(string addinName, string printer, LabelWriterTwinTurboTray tray, string template, string templateName, params string[] objects)
    {
        VelreVioConfiguration config = new VelreVioConfiguration(addinName);
        config.PrinterName = printer;
        config.TwinTurboTray = tray;
        config.SaveLabelAsFile(DYMO.DLS.Runtime.Label.Load(App.GetResourceStream("LabelTemplates/" + template + ".label").Stream), templateName);
        foreach (string name in objects)
        {
            config.ObjectNameList.AddObjectName(name);
        }
        config.Save();
        return config;
    }

    public static VelreVio.VelreVio Start(string addinName, params string[] addresses)
    {
        VelreVio.VelreVio addin = new VelreVio.VelreVio();
        VelreVioInitParams initParams = new VelreVioInitParams();
        initParams.showNoPrinterError = true;
        Assert.True(addin.Initialize(addinName, addinName, initParams));
        foreach (string address in addresses)
        {
            addin.AddAddressEntry(address);
        }
        return addin;
    }

    /// <summary>A fresh folder for the print jobs of one test.</summary>
    public static string NewJobFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("DYMO_PRINT_FOLDER", folder);
        Environment.SetEnvironmentVariable("DYMO_PRINTERS_FILE", null);
        Environment.SetEnvironmentVariable("DYMO_MARKET_REGION", null);
        Environment.SetEnvironmentVariable("DYMO_UI_LANGUAGE", null);
        return folder;
    }

    public static string[] Jobs(string folder)
    {
        return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
    }

    public static string PrintersFile(string xml)
    {
        string file = Path.Combine(Path.GetTempPath(), "printers-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(file, xml);
        Environment.SetEnvironmentVariable("DYMO_PRINTERS_FILE", file);
        return file;
    }

    public static string Resource(string name)
    {
        return new System.Resources.ResourceManager("VelreVio.StringResources", typeof(VelreVio.VelreVio).Assembly).GetString(name);
    }
}

/// <summary>
/// Plays the user on the calling thread's message loop: message boxes are read and answered, and
/// the print dialog, once shown, is handed to the test's steps. Whatever is still open after
/// 20 seconds is closed, so a broken path fails instead of hanging.
/// </summary>
sealed class User : IDisposable
{
    private readonly Timer _timer = new Timer();
    private readonly DateTime _deadline = DateTime.Now.AddSeconds(20);
    private readonly Queue<Action<Form>> _steps = new Queue<Action<Form>>();
    private Exception _failure;
    private Form _shown;
    private bool _busy;

    public readonly List<string> Messages = new List<string>();
    public DialogResult Answer = DialogResult.OK;

    public User(params Action<Form>[] steps)
    {
        foreach (Action<Form> step in steps)
        {
            _steps.Enqueue(step);
        }
        _timer.Interval = 50;
        _timer.Tick += Tick;
        _timer.Start();
    }

    /// <summary>Takes the print dialog from the library's Shown notification, as a host would.</summary>
    public User Watch(VelreVio.VelreVio addin)
    {
        addin.OnAddinUIShown += handle => _shown = (Form)Control.FromHandle(handle);
        return this;
    }

    private void Tick(object sender, EventArgs e)
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
        {
            if (form.GetType().Name == "MessageBoxForm")
            {
                Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                form.DialogResult = Answer;
            }
            else if ((_shown == null ? form.Name == "AddinUIDlg" : form == _shown) && form.Visible && !_busy && (_steps.Count > 0 || DateTime.Now > _deadline))
            {
                // The step runs after this tick returns, so message boxes it opens are still answered.
                Action<Form> step = _steps.Count > 0 && DateTime.Now <= _deadline ? _steps.Dequeue() : f => { throw new TimeoutException("The print dialog stayed open"); };
                _busy = true;
                form.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        step(form);
                    }
                    catch (Exception ex)
                    {
                        _failure = _failure ?? ex;
                        _steps.Clear();
                        form.Close();
                    }
                    _busy = false;
                }));
            }
        }
    }

    public static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    public static void Click(Form form, string name)
    {
        Find<Button>(form, name).PerformClick();
    }

    public void Dispose()
    {
        _timer.Dispose();
        if (_failure != null)
        {
            throw new Exception("A step in the dialog failed", _failure);
        }
    }
}
