using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Prompt.Data.Entity;
using RalnoLia.Data;

namespace RalnoLia.Migrations.Views
{
    /// <summary>
    /// Migrates the company's year database once shown, raises MigrationCompleted and closes; a
    /// failure is logged and the window closes without raising it.
    /// </summary>
    public class Migrator : Window
    {
        private readonly ILog log = LogManager.GetLogger(typeof(Migrator));
        private readonly long companyId;

        public event EventHandler MigrationCompleted;

        public Migrator(long companyId, long yearId)
        {
            this.companyId = companyId;
            Title = "Migration";
            Width = 420;
            Height = 120;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new TextBlock { Text = "Updating the company's data, please wait...", Margin = new Thickness(16) };
            // The migration starts only after the window has first been drawn, so the wait message
            // is on screen while it runs on the UI thread.
            ContentRendered += (sender, e) => Migrate();
        }

        private void Migrate()
        {
            try
            {
                // An unknown company id makes Find return null, and Of then throws when it reads
                // Folder. The catch logs it and the window still closes.
                using (var companies = new CompanyDatabase())
                using (var year = YearDatabase.Of(companies.Companies.Find(companyId)))
                {
                    // True forces the table check even when this database type was already
                    // initialized. Missing tables are added and existing rows stay.
                    year.Initialize(true);
                }
                // Raised only after both databases are disposed, so the program started by the
                // handler finds the files closed.
                MigrationCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            // Reached on success and on failure.
            Close();
        }
    }
}
