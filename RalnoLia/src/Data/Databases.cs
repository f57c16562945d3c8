using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Prompt.Data.Entity;
using RalnoLia.Core.CompanyDomain;

namespace RalnoLia.Data
{
    /// <summary>
    /// The program's databases are SQLite files; missing tables are created when a database type is
    /// first opened, and when Initialize(true) forces it.
    /// </summary>
    public class RalnoLiaConfiguration : DbConfiguration
    {
        public RalnoLiaConfiguration()
        {
            SetDbProviderServices(SQLiteServices.Instance);
            SetDatabaseInitializer(new CreateMissingTablesInitializer());
        }
    }

    /// <summary>
    /// Creates, from the provider's script, each table of the model that the database lacks; rows
    /// already there stay.
    /// </summary>
    public class CreateMissingTablesInitializer : IDatabaseInitializer
    {
        public void Initialize(Database database)
        {
            var existing = new HashSet<string>(database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table'"), StringComparer.OrdinalIgnoreCase);
            foreach (var script in database.CreateDatabaseScript().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var start = script.IndexOf('[') + 1;
                if (!existing.Contains(script.Substring(start, script.IndexOf(']') - start)))
                {
                    database.ExecuteSqlCommand(script);
                }
            }
        }
    }

    /// <summary>
    /// The company list: one SQLite file in the program's folder.
    /// </summary>
    [DbConfigurationType(typeof(RalnoLiaConfiguration))]
    public class CompanyDatabase : Database
    {
        public CompanyDatabase()
            : base(new SQLiteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Company.db")))
        {
        }

        public Table<CompanyData> Companies => GetTable<CompanyData>();

        protected override void OnModelCreating(DatabaseModelBuilder modelBuilder)
        {
            modelBuilder.Entity<CompanyData>().ToTable("Company").PrimaryKey(x => x.Id).Property(x => x.Name, 100).Property(x => x.Folder, 100);
        }
    }

    /// <summary>
    /// One company's year file: its years, processing queue and products.
    /// </summary>
    [DbConfigurationType(typeof(RalnoLiaConfiguration))]
    public class YearDatabase : Database
    {
        public YearDatabase(string connectionString)
            : base(new SQLiteConnection(connectionString))
        {
        }

        /// <summary>
        /// The year file of a company: Prompt.db in its folder under the program's folder.
        /// </summary>
        public static YearDatabase Of(CompanyData company)
        {
            return new YearDatabase("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, company.Folder, "Prompt.db"));
        }

        public Table<MasterData> MasterData => GetTable<MasterData>();

        public Table<ProcessingQueue> ProcessingQueues => GetTable<ProcessingQueue>();

        public Table<Product> Products => GetTable<Product>();

        protected override void OnModelCreating(DatabaseModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MasterData>().ToTable("MasterData").PrimaryKey(x => x.Id).Property(x => x.Year, 20);
            modelBuilder.Entity<ProcessingQueue>().ToTable("ProcessingQueue").PrimaryKey(x => x.Id)
                .Property(x => x.FileType, 50).Property(x => x.FileName).Property(x => x.DeveloperId, 50).Property(x => x.Status, 50)
                .Property(x => x.IsProcessed).Property(x => x.Store, 50).Property(x => x.Content, int.MaxValue).Property(x => x.Remarks)
                .Property(x => x.ShortMessage, int.MaxValue).Property(x => x.FullMessage, int.MaxValue);
            modelBuilder.Entity<Product>().ToTable("Product").PrimaryKey(x => x.Id)
                .Property(x => x.Upc, 50).Property(x => x.Code, 50).Property(x => x.Name).Property(x => x.Pack, 50)
                .Property(x => x.CompanyName).Property(x => x.CompanyCode, 50).Property(x => x.DivisionName).Property(x => x.DivisionCode, 50)
                .Property(x => x.Pts).Property(x => x.Ptr).Property(x => x.Mrp).Property(x => x.Hsn, 50).Property(x => x.ClosingStock).Property(x => x.Deleted);
        }
    }

    /// <summary>
    /// A financial year of the company.
    /// </summary>
    public class MasterData
    {
        public long Id { get; set; }

        public string Year { get; set; }
    }

    /// <summary>
    /// A queued export: its payload is held in Content, or in FileName under the Export folder
    /// when Store is "Filebase".
    /// </summary>
    public class ProcessingQueue
    {
        public long Id { get; set; }

        public string FileType { get; set; }

        public string FileName { get; set; }

        public string DeveloperId { get; set; }

        public string Status { get; set; }

        public bool IsProcessed { get; set; }

        public string Store { get; set; }

        public string Content { get; set; }

        public string Remarks { get; set; }

        public string ShortMessage { get; set; }

        public string FullMessage { get; set; }
    }

    public class Product
    {
        public long Id { get; set; }

        public string Upc { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Pack { get; set; }

        public string CompanyName { get; set; }

        public string CompanyCode { get; set; }

        public string DivisionName { get; set; }

        public string DivisionCode { get; set; }

        public decimal Pts { get; set; }

        public decimal Ptr { get; set; }

        public decimal Mrp { get; set; }

        public string Hsn { get; set; }

        public decimal ClosingStock { get; set; }

        public bool Deleted { get; set; }
    }
}
