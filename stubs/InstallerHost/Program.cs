// Stands in for the setup's custom-action host, which these machines lack: it creates each
// [RunInstaller(true)] installer of an assembly, hands it SerialKey and installtarget through
// its Context and runs Install and Commit (Rollback when Install fails), or Uninstall with /u.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallerHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = false;
            string assembly = null;
            InstallContext context = new InstallContext();
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (arg == "/u") uninstall = true;
                else if (arg.StartsWith("/") && equals > 1) context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                else assembly = arg;
            }
            if (assembly == null)
            {
                Console.Error.WriteLine("usage: InstallerHost [/u] /SerialKey=KEY /installtarget=DIR path/to/installers.dll");
                return 2;
            }

            foreach (Type type in Assembly.LoadFrom(assembly).GetTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type)) continue;

                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                // Each installer gets a new, empty state here, Uninstall included; InstallUtil
                // instead keeps the state that Install filled in an .InstallState file and hands
                // it back to Uninstall.
                IDictionary state = new Hashtable();
                if (uninstall)
                {
                    installer.Uninstall(state);
                    Console.WriteLine(type.FullName + ": uninstalled");
                    continue;
                }
                try
                {
                    installer.Install(state);
                }
                catch (Exception e)
                {
                    installer.Rollback(state);
                    Console.Error.WriteLine(type.FullName + ": " + e.Message);
                    return 1;
                }
                installer.Commit(state);
                Console.WriteLine(type.FullName + ": installed");
            }
            return 0;
        }
    }
}
