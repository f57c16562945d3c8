using System;
using System.IO;
using System.Linq;
using Prompt.Data.Entity;
using RalnoLia.Core;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Core.Infrastructure;
using RalnoLia.Data;
using RalnoLia.Services;
using Xunit;

namespace Back.Tests.ErpCore
{
    /// <summary>
    /// Companies of the company list in the program's folder, each with a migrated year file.
    /// </summary>
    public static class Erp
    {
        /// <summary>
        /// Each company gets a folder named from a new Guid under the program's folder, so tests
        /// never share a year file. The company list is migrated before the row is added.
        /// </summary>
        public static CompanyData NewCompany(string name = "Sharma Pharma")
        {
            var company = new CompanyData { Name = name, Folder = "co-" + Guid.NewGuid().ToString("N") };
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, company.Folder));
            using (var list = new CompanyDatabase())
            {
                list.Initialize(true);
                list.Companies.Add(company);
            }
            using (var year = YearDatabase.Of(company))
                year.Initialize(true);
            return company;
        }

        /// <summary>
        /// Refreshing the scope makes services resolved afterwards work on the newly selected
        /// company.
        /// </summary>
        public static CompanyData Select(CompanyData company)
        {
            Global.CurrentCompany = company;
            DependencyResolver.RefreshLifeTimeScopeOnComapanyChange();
            return company;
        }

        public static long Queue(CompanyData company, ProcessingQueue row)
        {
            using (var year = YearDatabase.Of(company))
                year.ProcessingQueues.Add(row);
            // Add sets the generated key on the row.
            return row.Id;
        }
    }

    public class ErpCoreTests
    {
        [Fact]
        public void A_company_is_found_by_id_in_the_company_list()
        {
            var company = Erp.NewCompany("Gupta Distributors");
            using (var list = new CompanyDatabase())
            {
                Assert.Equal("Gupta Distributors", list.Companies.Find(company.Id).Name);
                Assert.Null(list.Companies.Find(company.Id + 1000));
            }
        }

        [Fact]
        public void The_last_year_row_of_a_company_year_file_is_read()
        {
            var company = Erp.NewCompany();
            var connection = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, company.Folder, "Prompt.db");
            using (var year = new YearDatabase(connection))
            {
                Assert.Null(year.MasterData.LastOrDefault());
                year.MasterData.Add(new MasterData { Year = "2023-24" });
                year.MasterData.Add(new MasterData { Year = "2024-25" });
            }
            using (var year = new YearDatabase(connection))
                Assert.Equal("2024-25", year.MasterData.LastOrDefault().Year);
        }

        [Fact]
        public void Migration_creates_missing_tables_and_keeps_rows()
        {
            // This company is never added to the company list. The year file only needs its
            // folder.
            var company = new CompanyData { Id = 99, Name = "New", Folder = "co-" + Guid.NewGuid().ToString("N") };
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, company.Folder));
            using (var year = YearDatabase.Of(company))
            {
                year.Initialize(true);
                Assert.Equal(new[] { "MasterData", "ProcessingQueue", "Product" }, year.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").ToArray());
                year.MasterData.Add(new MasterData { Year = "2024-25" });
                // Drops one table so the second Initialize has to recreate it while the MasterData
                // row stays.
                year.ExecuteSqlCommand("DROP TABLE Product");
            }
            using (var year = YearDatabase.Of(company))
            {
                year.Initialize(true);
                Assert.Equal("2024-25", year.MasterData.LastOrDefault().Year);
                Assert.Empty(year.Products.ToList());
            }
        }

        [Fact]
        public void The_queue_service_follows_the_current_company()
        {
            var first = Erp.NewCompany();
            var second = Erp.NewCompany();
            var id = Erp.Queue(first, new ProcessingQueue { FileType = "Customer", FileName = "U1_1.ump", Status = "Fresh", DeveloperId = "Prompt" });
            Erp.Queue(first, new ProcessingQueue { FileType = "Product", FileName = "U1_2.uum", Status = "Fresh", DeveloperId = "Prompt" });
            Erp.Queue(second, new ProcessingQueue { FileType = "Customer", FileName = "U2_1.ump", Status = "Fresh", DeveloperId = "Prompt" });

            RalnoLiaContext.Initialize(false);
            Erp.Select(first);
            var service = new DependencyResolver().Resolve<IProcessingQueueService>();
            // Within one company scope the same service instance is returned.
            Assert.Same(service, new DependencyResolver().Resolve<IProcessingQueueService>());
            Assert.Equal(new[] { id }, service.GetAll(x => x.FileType == "Customer").Select(x => x.Id));
            var row = service.Find(id);
            row.Status = "Success";
            row.IsProcessed = true;
            service.Update(row);
            using (var year = YearDatabase.Of(first))
                Assert.True(year.ProcessingQueues.Find(id).IsProcessed);
            Assert.Null(service.Find(id + 100));

            Erp.Select(second);
            var other = new DependencyResolver().Resolve<IProcessingQueueService>();
            // After switching companies, only the second company's queue row is seen.
            Assert.Equal(new[] { "U2_1.ump" }, other.GetAll(x => true).Select(x => x.FileName));
        }

        [Fact]
        public void Hash_gives_the_SHA256_as_hex()
        {
            // The standard SHA-256 value for "abc", as lowercase hex.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hash.GetHash("abc", HashType.SHA256));
        }
    }
}
