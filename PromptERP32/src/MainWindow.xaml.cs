using System;
using System.Linq;
using System.Windows;

using Prompt.Data.Entity;

using log4net;
using System.Diagnostics;
using System.Configuration;
using RalnoLia.Core;
using RalnoLia.Core.Configuration;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Core.Infrastructure;
using RalnoLia.Migrations.Views;
using RalnoLia.Data;


namespace PromptERP32
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ILog log = LogManager.GetLogger(typeof(MainWindow));

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.ForceShutdown)
                {
                    System.Windows.MessageBox.Show("Configuration exception occurs. Please restart the application.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                    return;
                }

                bool selected = false;

                // A CompanyId of 0 means no usable company argument was given.
                if (App.CompanyId != 0)
                {
                    using CompanyDatabase compdb = new CompanyDatabase();
                    CompanyData company = compdb.Companies.Find(App.CompanyId);

                    // Assigned even when Find returns null.
                    Global.CurrentCompany = company;

                    if (company != null)
                    {
                        // Each company's year database sits under its own folder. The last
                        // MasterData row is taken as the current year, and the YearId argument is
                        // not used for this lookup.
                        // Disposed at the end of this block, so the file is free for the migration.
                        using YearDatabase yearDb = new YearDatabase($@"Data Source=|DataDirectory|\{Global.CurrentCompany.Folder}\Prompt.db");
                        MasterData yearData = yearDb.MasterData.LastOrDefault();
                        Global.CurrentYear = yearData;

                        // Migration proceeds only when the company exists and has at least one
                        // year row.
                        selected = yearData != null;
                    }
                }

                if (!selected)
                {
                    System.Windows.MessageBox.Show("Please Select Company.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown(0);
                    return;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                Application.Current.Shutdown();
                return;
            }

            try
            {
                // The section comes from the copied configuration. "as" yields null if the section
                // is missing or of another type.
                RalnoLiaContext.Replace(RalnoLiaContext.CreateEngineInstance(ConfigurationManager.GetSection("BusinessConfig") as BusinessConfig));

                Migrator migrator = new Migrator(App.CompanyId, App.YearId)
                {
                    ShowInTaskbar = true
                };

                migrator.MigrationCompleted += Migrator_MigrationCompleted;

                // The migrator becomes the application's main window before this one closes.
                // ShowDialog then blocks until the migration window closes.
                Application.Current.MainWindow = migrator;
                this.Close();
                Application.Current.MainWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The main program is restarted only on completion. A start failure is logged and not
        /// shown.
        /// </summary>
        private void Migrator_MigrationCompleted(object sender, EventArgs e)
        {
            try
            {
                Process.Start("PromptERP.exe");
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Unable to start PromptERP.exe after migration, Error: {0}", ex);
            }
        }
    }
}
