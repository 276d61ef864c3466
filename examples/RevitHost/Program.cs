// Does Revit's part for the add-in, and no more: reads the add-in manifest beside this program,
// loads the add-in, starts it, opens the model file, runs the commands named on the command line
// by class name as a ribbon click would (applying a changed model where "--apply FILE" stands
// between two commands), closes the model and shuts the add-in down.
//   mono RevitHost.exe MODEL COMMAND... [--apply CHANGED_MODEL COMMAND...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: RevitHost.exe MODEL COMMAND... [--apply CHANGED_MODEL COMMAND...]");
            return 2;
        }
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        XElement addIn = XDocument.Load(Directory.GetFiles(folder, "*.addin").First()).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
        Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
        IExternalApplication external = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"));

        Autodesk.Revit.ApplicationServices.Application application = new Autodesk.Revit.ApplicationServices.Application();
        UIControlledApplication controlled = new UIControlledApplication();
        try
        {
            Console.WriteLine("OnStartup: " + external.OnStartup(controlled));
        }
        catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
        {
            Console.WriteLine("OnStartup: the ribbon's WPF images do not load under Mono (" + e.Message + "); going on");
        }

        Document document = application.OpenDocumentFile(args[0]);
        Console.WriteLine("Opened " + document.PathName);
        int failures = 0;
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--apply")
            {
                application.ApplyModelFile(document, args[++i]);
                Console.WriteLine("Applied " + args[i]);
                continue;
            }
            IExternalCommand command = (IExternalCommand)assembly.CreateInstance(args[i]);
            string message = "";
            Result result = command.Execute(new ExternalCommandData(new UIApplication(application)), ref message, new ElementSet());
            Console.WriteLine(args[i] + ": " + result + (message == "" ? "" : " " + message));
            if (result == Result.Failed) failures++;
        }
        document.Close(false);
        Console.WriteLine("OnShutdown: " + external.OnShutdown(controlled));
        return failures;
    }
}
