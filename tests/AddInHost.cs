/*
 * Loads the add-in the way the host does. It reads the single manifest next to the test assembly,
 * loads the assembly that manifest names, creates its application class and calls OnStartup,
 * keeping the result in Startup. Tests then open documents through Application and run commands by
 * class name with Run, which creates a new command instance from the same loaded assembly on each
 * call. CloseDialogs and Model are static helpers that need no host: the first dismisses forms
 * that a call opens, the second writes a throwaway model file.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// Starts the add-in as examples/RevitHost does: through its manifest, beside the test assembly.
class AddInHost
{
    /// <summary>
    /// Every path in this class is relative to the test assembly's folder, so the manifest, the
    /// add-in assembly and the sample folder are all expected there.
    /// </summary>
    public static readonly string Folder = Path.GetDirectoryName(typeof(AddInHost).Assembly.Location);
    public readonly Autodesk.Revit.ApplicationServices.Application Application = new Autodesk.Revit.ApplicationServices.Application();
    public readonly UIControlledApplication Controlled;
    public readonly IExternalApplication AddIn;
    public readonly Assembly Assembly;
    public Result Startup = Result.Failed;

    public AddInHost()
    {
        // Single throws if the folder holds no manifest or more than one, so a stray .addin file
        // makes every host construction fail.
        XElement addIn = XDocument.Load(Directory.GetFiles(Folder, "*.addin").Single()).Root.Element("AddIn");
        Assembly = Assembly.LoadFrom(Path.Combine(Folder, (string)addIn.Element("Assembly")));
        AddIn = (IExternalApplication)Assembly.CreateInstance((string)addIn.Element("FullClassName"));
        Controlled = new UIControlledApplication();
        // Startup stays Failed when OnStartup throws a FileNotFoundException or TypeLoadException
        // whose message mentions PresentationCore; any other exception escapes the constructor.
        try
        {
            Startup = AddIn.OnStartup(Controlled);
        }
        catch (FileNotFoundException e) when (e.Message.Contains("PresentationCore"))
        {
        }
        catch (TypeLoadException e) when (e.Message.Contains("PresentationCore"))
        {
        }
    }

    public static string Sample(string name) { return Path.Combine(Folder, "sample", name); }

    public Result Run(string commandClass)
    {
        string message = "";
        // Assembly.CreateInstance returns null for an unknown class name, so a misspelled command
        // fails with a NullReferenceException on the Execute call.
        IExternalCommand command = (IExternalCommand)Assembly.CreateInstance(commandClass);
        return command.Execute(new ExternalCommandData(new UIApplication(Application)), ref message, new ElementSet());
    }

    // Closes each window that opens while the action runs (a modal loop runs the timer), and returns their titles.
    public static List<string> CloseDialogs(Action action, Action<Form> use = null)
    {
        List<string> titles = new List<string>();
        Timer timer = new Timer { Interval = 300 };
        // A Windows Forms timer ticks on this thread, so a window is caught within about 300 ms of
        // opening.
        timer.Tick += (sender, e) =>
        {
            // The forms are copied with ToList first because Close removes them from OpenForms
            // during the loop; use runs before Close, while the form's controls still exist.
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                titles.Add(form.Text);
                if (use != null)
                    use(form);
                form.Close();
            }
        };
        timer.Start();
        try
        {
            action();
        }
        finally
        {
            // Disposing in finally stops the timer even when action throws, so a leftover tick
            // cannot close another test's forms.
            timer.Dispose();
        }
        return titles;
    }

    // A model file of the given lines, in a folder of its own.
    public static string Model(params string[] lines)
    {
        // Each model gets its own random folder, so files written beside it, such as an export, do
        // not clash with other tests.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        File.WriteAllLines(Path.Combine(folder, "model.txt"), lines);
        return Path.Combine(folder, "model.txt");
    }
}
