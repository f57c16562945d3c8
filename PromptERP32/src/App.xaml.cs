using System;
using System.IO;
using System.Windows;
using log4net;
using log4net.Config;

using Prompt.Data.Entity;

using RalnoLia.Core;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Core.Configuration;
using RalnoLia.Core.Infrastructure;
using RalnoLia.Data;
using RalnoLia.Migrations.Views;

namespace PromptERP32
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static bool ForceShutdown = false;

        public static long CompanyId { get; private set; }
        public static long YearId { get; private set; }

        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => PromptERP.Resources.ResourceManager.ResolveAssembly(e.Name);

            try
            {
                string erpConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PromptERP.exe.config");
                string ownConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PromptERP32.exe.config");

                // Overwrites this program's configuration file with the main program's, so
                // sections such as BusinessConfig match. It runs in the constructor, before any
                // section is read.
                System.IO.File.Copy(erpConfig, ownConfig, true);
            }
            catch
            {
                // A failed copy only sets a flag. MainWindow checks it when loaded, shows an error
                // and shuts down.
                ForceShutdown = true;
            }
        }

        private readonly ILog Log = LogManager.GetLogger(typeof(App));

        internal static string MapPath(string path)
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            path = path.Replace("~/", "").TrimStart(new[] { '/' }).Replace('/', '\\');

            // Strips "\bin\Debug\" so a debug run reads from the project folder. For example,
            // "C:\App\bin\Debug\" with "~/log4net.config" gives "C:\App\log4net.config".
            return Path.Combine(basePath.Replace("\\bin\\Debug\\", "\\"), path);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            FileInfo logFileInfo = new FileInfo(MapPath("~/log4net.config"));
            if (logFileInfo.Exists)
            {
                // Logging stays unconfigured when the file is absent. When it is present, edits
                // are picked up while the program runs.
                XmlConfigurator.ConfigureAndWatch(logFileInfo);
            }

            // A missing or non-numeric argument leaves the id at 0.
            if (e.Args?.Length > 0 && long.TryParse(e.Args[0], out long cid))
            {
                CompanyId = cid;
            }

            if (e.Args?.Length > 1 && long.TryParse(e.Args[1], out long yid))
            {
                YearId = yid;
            }
        }
    }
}
