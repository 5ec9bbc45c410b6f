// Stands in for Visual Studio's add-in host, which these machines lack: it reads an .AddIn
// file, creates the add-in class it names and makes the calls that the host makes, then prints
// the toolbox that the add-in built.
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using EnvDTE;
using Extensibility;

namespace VisualStudioHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VisualStudioHost path/to/AddIn.AddIn");
                return 2;
            }
            XmlDocument addinfile = new XmlDocument();
            addinfile.Load(args[0]);
            XmlNamespaceManager ns = new XmlNamespaceManager(addinfile.NameTable);
            ns.AddNamespace("x", "http://schemas.microsoft.com/AutomationExtensibility");
            string assembly = addinfile.SelectSingleNode("/x:Extensibility/x:Addin/x:Assembly", ns).InnerText;
            string classname = addinfile.SelectSingleNode("/x:Extensibility/x:Addin/x:FullClassName", ns).InnerText;
            string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));

            Assembly addinassembly = Assembly.LoadFrom(Path.Combine(folder, assembly));
            Toolbox toolbox = new Toolbox();
            object application = toolbox.Application();
            AddIn addin = Automation.Make<AddIn>(delegate(string member, object[] a) { throw Automation.Unknown(member); });
            Array custom = new object[0];

            // The host starts the add-in, and loads it once more, as when it is switched on again.
            IDTExtensibility2 first = (IDTExtensibility2)addinassembly.CreateInstance(classname, false);
            first.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            first.OnAddInsUpdate(ref custom);
            first.OnStartupComplete(ref custom);
            IDTExtensibility2 second = (IDTExtensibility2)addinassembly.CreateInstance(classname, false);
            second.OnConnection(application, ext_ConnectMode.ext_cm_AfterStartup, addin, ref custom);

            first.OnBeginShutdown(ref custom);
            second.OnBeginShutdown(ref custom);
            first.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            second.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

            toolbox.Print();
            return 0;
        }
    }
}
