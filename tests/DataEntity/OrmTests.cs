using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Prompt.Data.Entity;
using Prompt.Data.Entity.Core;
using Prompt.Data.Entity.Core.Attributes;
using Prompt.Data.Entity.Infrastructure;
using Xunit;

namespace Back.Tests.DataEntity
{
    public class Party
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Balance { get; set; }
        public DateTime Since { get; set; }
        public bool Active { get; set; }
        public int GroupId { get; set; }
        public PartyGroup Group { get; set; }
    }

    public class PartyGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [Prompt.Data.Entity.Core.Attributes.Table("Note")]
    public class Note
    {
        [PrimaryKey, Column("Id")] public long Id { get; set; }
        [Column("Text")] public string Text { get; set; }
    }

    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration() { SetDbProviderServices(SQLiteServices.Instance); }
    }

    public class SqlConfiguration : DbConfiguration
    {
        public SqlConfiguration() { SetDbProviderServices(SqlServices.Instance); }
    }

    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class PartyDatabase : Database
    {
        public PartyDatabase(string file) : base(new SQLiteConnection("Data Source=" + file)) { }

        protected override void OnModelCreating(DatabaseModelBuilder modelBuilder) => Map(modelBuilder);

        /// <summary>
        /// Shared by LinkedPartyDatabase and SqlPartyDatabase so all three have the same Party
        /// model. It returns the Party configuration so a caller can chain more mapping onto it.
        /// Group is left unmapped here.
        /// </summary>
        internal static TypeConfiguration<Party> Map(DatabaseModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PartyGroup>().ToTable("PartyGroup").PrimaryKey(x => x.Id).Property(x => x.Name, 50);
            return modelBuilder.Entity<Party>().ToTable("Party").PrimaryKey(x => x.Id).Property(x => x.Name, 50)
                .Property(x => x.Balance).Property(x => x.Since).Property(x => x.Active).Property(x => x.GroupId);
        }

        public Table<Party> Parties => GetTable<Party>();
    }

    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class LinkedPartyDatabase : PartyDatabase
    {
        public LinkedPartyDatabase(string file) : base(file) { }
        /// <summary>
        /// Adds the GroupId → Group link on top of the shared model. PartyDatabase alone never
        /// loads Group.
        /// </summary>
        protected override void OnModelCreating(DatabaseModelBuilder modelBuilder) => Map(modelBuilder).HasForeignKey(x => x.GroupId).Entity(x => x.Group);
    }

    /// <summary>
    /// Uses the application's own configuration instead of SQLiteConfiguration. The disposal test
    /// relies on this type not opening its file.
    /// </summary>
    [DbConfigurationType(typeof(RalnoLia.Data.RalnoLiaConfiguration))]
    public class InitializedPartyDatabase : PartyDatabase
    {
        public InitializedPartyDatabase(string file) : base(file) { }
    }

    public class DayRate
    {
        public DateTime Day { get; set; }
        public string Name { get; set; }
    }

    public class Bill
    {
        public int Id { get; set; }
        public DateTime Day { get; set; }
        public DayRate Rate { get; set; }
    }

    public class Voucher
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// DayRate is keyed by a DateTime, and Bill links to it through that same Day value rather than
    /// through an integer id.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class RateDatabase : Database
    {
        public RateDatabase(string file) : base(new SQLiteConnection("Data Source=" + file)) { }

        protected override void OnModelCreating(DatabaseModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DayRate>().ToTable("DayRate").PrimaryKey(x => x.Day).Property(x => x.Name, 50);
            modelBuilder.Entity<Bill>().ToTable("Bill").PrimaryKey(x => x.Id).Property(x => x.Day).HasForeignKey(x => x.Day).Entity(x => x.Rate);
            modelBuilder.Entity<Voucher>().ToTable("Voucher").PrimaryKey(x => x.Id).Property(x => x.Name, 50);
        }
    }

    /// <summary>
    /// The connection string points at no reachable database. The tests only build scripts and
    /// commands from this class and never open it.
    /// </summary>
    [DbConfigurationType(typeof(SqlConfiguration))]
    public class SqlPartyDatabase : Database
    {
        public SqlPartyDatabase() : base(new SqlConnection("Server=127.0.0.1;Database=none")) { }
        protected override void OnModelCreating(DatabaseModelBuilder modelBuilder) => PartyDatabase.Map(modelBuilder);
    }

    public sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "back-" + Guid.NewGuid().ToString("N"));
        public TempFolder() { Directory.CreateDirectory(Path); }
        public string File(string name) => System.IO.Path.Combine(Path, name);
        /// <summary>
        /// Pooled SQLite connections can keep the file open. Clearing the pools first lets the
        /// folder be deleted. A delete that still fails is ignored so that cleanup never fails a
        /// test.
        /// </summary>
        public void Dispose() { SQLiteConnection.ClearAllPools(); try { Directory.Delete(Path, true); } catch (IOException) { } }
    }

    public class OrmTests : IDisposable
    {
        readonly TempFolder folder = new TempFolder();
        readonly PartyDatabase db;

        /// <summary>
        /// Each test gets a fresh file. The create script holds one statement per line and is run
        /// line by line, with blank lines dropped. The 'Retail' row gets Id 1, which is the GroupId
        /// that NewParty sets.
        /// </summary>
        public OrmTests()
        {
            db = new PartyDatabase(folder.File("party.db"));
            foreach (var statement in db.CreateDatabaseScript().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                db.ExecuteSqlCommand(statement);
            db.ExecuteSqlCommand("INSERT INTO PartyGroup(Name) VALUES('Retail')");
        }

        public void Dispose() { db.Dispose(); folder.Dispose(); }

        /// <summary>
        /// The tests assert these values back: Balance 12.5, Since 2024-04-01, and GroupId 1, the
        /// 'Retail' group.
        /// </summary>
        Party NewParty(string name) => new Party { Name = name, Balance = 12.5m, Since = new DateTime(2024, 4, 1), Active = true, GroupId = 1 };

        [Fact]
        public void Script_per_provider_declares_the_key_and_columns()
        {
            var sqlite = db.CreateDatabaseScript();
            // SQLite stores decimals as float and gives names NOCASE. SQL Server uses decimal(18,
            // 4) and an IDENTITY key, with no collation.
            Assert.Contains("CREATE TABLE [Party] ([Id] integer PRIMARY KEY, [Name] varchar(50) NULL COLLATE NOCASE", sqlite);
            Assert.Contains("[Balance] float NOT NULL", sqlite);
            var sql = new SqlPartyDatabase().CreateDatabaseScript();
            Assert.Contains("CREATE TABLE [Party]", sql);
            Assert.DoesNotContain("COLLATE NOCASE", sql);
            Assert.Contains("[Id] integer IDENTITY(1,1) PRIMARY KEY", sql);
            Assert.Contains("[Balance] decimal(18, 4) NOT NULL", sql);
        }

        [Fact]
        public void Table_adds_finds_updates_and_removes_rows()
        {
            var parties = db.Parties;
            var first = NewParty("Alpha");
            parties.Add(first);
            parties.Add(NewParty("Beta"));
            // Add writes the generated key back into the object. The first row of an empty table
            // gets 1.
            Assert.Equal(1, first.Id);

            var found = db.GetTable<Party>().Find(1);
            Assert.Equal("Alpha", found.Name);
            Assert.Equal(12.5m, found.Balance);
            Assert.Equal(new DateTime(2024, 4, 1), found.Since);
            Assert.True(found.Active);

            first.Name = "Alpha Ltd";
            parties.Update(first);
            // FindAll takes a raw SQL condition, and 'alpha%' has to match the renamed "Alpha
            // Ltd".
            Assert.Equal("Alpha Ltd", parties.FindAll("Name LIKE 'alpha%'").Single().Name);
            Assert.Equal("Alpha Ltd", parties.First().Name);
            Assert.Equal("Beta", parties.Last().Name);
            Assert.Equal("Beta", parties.FirstOrDefault("Id = 2").Name);
            Assert.Null(parties.FirstOrDefault("Id = 9"));
            Assert.True(parties.Any());
            // Max returns an object whose type comes from the provider, so it is converted before
            // the compare.
            Assert.Equal(2L, Convert.ToInt64(parties.Max("Id")));
            Assert.Contains(first, parties.Local);

            parties.Remove(first);
            Assert.Null(parties.Find(1));
            Assert.DoesNotContain(first, parties.Local);
            // Load refills Local from the database, so only Beta is left after the remove.
            parties.Load();
            Assert.Equal(new[] { "Beta" }, parties.Local.Select(p => p.Name));
        }

        [Fact]
        public void Linked_entity_loads_through_its_foreign_key()
        {
            db.Parties.Add(NewParty("Alpha"));
            // The row is written through PartyDatabase, then read through LinkedPartyDatabase on
            // the same file, because only that type maps Group.
            using (var linked = new LinkedPartyDatabase(folder.File("party.db")))
                Assert.Equal("Retail", linked.Parties.FindAll("Id = 1").Single().Group.Name);
            // A later instance of the type, on another file, reads the links through its own context.
            File.Copy(folder.File("party.db"), folder.File("other.db"));
            using (var other = new LinkedPartyDatabase(folder.File("other.db")))
            {
                other.ExecuteSqlCommand("UPDATE PartyGroup SET Name = 'Stockist'");
                Assert.Equal("Stockist", other.Parties.FindAll("Id = 1").Single().Group.Name);
            }
        }

        [Fact]
        public void ObjectSet_tracks_states_and_saves_them()
        {
            var set = db.Set<Party>();
            var a = NewParty("A");
            var b = NewParty("B");
            set.Add(a);
            set.Add(b);
            Assert.Equal(EntityState.Added, set.Entry(a).State);
            db.SaveChanges();
            // Keys are assigned on SaveChanges, in the order the entities were added.
            Assert.Equal(new[] { 1, 2 }, new[] { a.Id, b.Id });
            Assert.Equal(EntityState.Unchanged, set.Entry(a).State);

            b.Name = "B2";
            set.Entry(b).State = EntityState.Modified;
            set.Remove(a);
            db.SaveChanges();
            var rows = set.ToList();
            Assert.Equal(new[] { "B2" }, rows.Select(p => p.Name));
            Assert.Equal(12.5m, rows[0].Balance);

            // This is a new instance carrying the existing key 2. It is not loaded from the set.
            // Only Name is checked afterwards.
            var attached = new Party { Id = 2, Name = "B3", Since = DateTime.Today, GroupId = 1 };
            set.Attach(attached);
            set.Entry(attached).State = EntityState.Modified;
            db.SaveChanges();
            Assert.Equal("B3", db.ExecuteScalar("SELECT Name FROM Party WHERE Id = 2"));
            // Row 1 was removed by the second save.
            Assert.Null(set.Find(1));

            // A batch that fails keeps its changes pending, and the next save sends them.
            var c = NewParty("C");
            set.Add(c);
            db.ExecuteSqlCommand("ALTER TABLE Party RENAME TO PartyAway");
            Assert.Throws<InvalidCommandException>(() => db.SaveChanges());
            Assert.Equal(EntityState.Added, set.Entry(c).State);
            db.ExecuteSqlCommand("ALTER TABLE PartyAway RENAME TO Party");
            db.SaveChanges();
            // The key of c is only known after the save that succeeded.
            Assert.Equal("C", db.ExecuteScalar("SELECT Name FROM Party WHERE Id = " + c.Id));
        }

        [Fact]
        public void Date_keys_find_rows_and_links()
        {
            using (var rates = new RateDatabase(folder.File("rates.db")))
            {
                foreach (var statement in rates.CreateDatabaseScript().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    rates.ExecuteSqlCommand(statement);
                // The rows are written by raw SQL in this text form, and Find with a DateTime has
                // to match it.
                rates.ExecuteSqlCommand("INSERT INTO DayRate VALUES('2024-04-01 00:00:00', 'April list')");
                rates.ExecuteSqlCommand("INSERT INTO Bill(Day) VALUES('2024-04-01 00:00:00')");
                var day = new DateTime(2024, 4, 1);
                Assert.Equal("April list", rates.GetTable<DayRate>().Find(day).Name);
                Assert.Equal("April list", rates.Set<DayRate>().Find(day).Name);
                Assert.Equal("April list", rates.GetTable<DayRate>().LastOrDefault().Name);
                Assert.Equal("April list", rates.GetTable<Bill>().Find(1).Rate.Name);
                // SQL Server holds a Guid key as text long enough for it.
                var voucher = ((IObjectContextAdapter)rates).ObjectContext.GetTable<Voucher>().Configuration;
                // Builds the SQL Server script from the model of a SQLite database, so no SQL
                // Server connection is needed.
                Assert.Contains("[Id] varchar(255) PRIMARY KEY", new SqlDatabaseScriptGenerator().Generate(voucher));
            }
        }

        [Fact]
        public void Bool_property_reads_an_integer_column()
        {
            db.ExecuteSqlCommand("DROP TABLE Party");
            // The table is rebuilt with Active as an integer column, to check that a bool property
            // reads 1 as true.
            db.ExecuteSqlCommand("CREATE TABLE Party (Id integer PRIMARY KEY, Name varchar(50), Balance float, Since DateTime, Active integer, GroupId int)");
            db.ExecuteSqlCommand("INSERT INTO Party(Name, Balance, Since, Active, GroupId) VALUES('Alpha', 1, '2024-04-01', 1, 1)");
            Assert.True(db.Parties.Find(1).Active);
        }

        [Fact]
        public void Database_disposed_unused_opens_nothing_and_a_wrapped_context_initializes()
        {
            var path = folder.File("unused.db");
            // The database is never used, so its file must not be created. SQLite creates the file
            // when a connection opens.
            new InitializedPartyDatabase(path).Dispose();
            Assert.False(File.Exists(path));
            new Database(((IObjectContextAdapter)db).ObjectContext).Initialize(true);
        }

        [Fact]
        public void Raw_sql_runs_scalars_tables_and_typed_queries()
        {
            db.Parties.Add(NewParty("Alpha"));
            Assert.Equal(1, db.ExecuteSqlCommand("UPDATE Party SET Balance = 99.5"));
            // SQLite returns COUNT(*) as a 64-bit integer, hence 1L.
            Assert.Equal(1L, db.ExecuteScalar("SELECT COUNT(*) FROM Party"));
            DataTable table = db.ExecuteDataTable("SELECT Name FROM Party");
            Assert.Equal("Alpha", table.Rows[0]["Name"]);
            // @p0 binds the first argument after the SQL text.
            Assert.Equal(new[] { 1 }, db.SqlQuery<int>("SELECT Id FROM Party WHERE Name = @p0", "Alpha").ToArray());
            Assert.Equal(99.5m, db.SqlQuery<Party>("SELECT * FROM Party").Single().Balance);
        }

        [Fact]
        public void Query_executer_batches_commit_or_roll_back()
        {
            using (var executer = db.BeingQueryExecuter())
            {
                executer.AddCommand("INSERT INTO PartyGroup(Name) VALUES('Stockist')");
                executer.AddCommand("INSERT INTO PartyGroup(Name) VALUES('Chemist')");
                // Returns the number of affected rows for the batch: 2 inserts.
                Assert.Equal(2, executer.ExecuteCommands(true));

                executer.AddCommand("INSERT INTO PartyGroup(Name) VALUES('Lost')");
                executer.AddCommand("INSERT INTO NoSuchTable VALUES(1)");
                // Run in a transaction, the failing batch also undoes 'Lost'.
                Assert.Throws<InvalidCommandException>(() => executer.ExecuteCommands(true));

                executer.AddCommand("INSERT INTO PartyGroup(Name) VALUES('Kept')");
                executer.AddCommand("INSERT INTO NoSuchTable VALUES(1)");
                // Run without a transaction, 'Kept' stays even though the next command fails. The
                // list at the end checks both outcomes.
                Assert.Throws<InvalidCommandException>(() => executer.ExecuteCommands(false));
            }
            // A reader that fails to open leaves the executer's own connection closed.
            var connection = new SQLiteConnection("Data Source=" + folder.File("party.db"));
            using (var executer = Database.CreateQueryExecuter(connection, SQLiteFactory.Instance))
            {
                Assert.ThrowsAny<SQLiteException>(() => executer.ExecuteReader("SELECT * FROM NoSuchTable"));
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
            Assert.Equal(new[] { "Retail", "Stockist", "Chemist", "Kept" }, db.SqlQuery<string>("SELECT Name FROM PartyGroup ORDER BY Id").ToArray());
        }

        [Fact]
        public void Parameter_helpers_bind_typed_values()
        {
            db.Parties.Add(NewParty("Alpha"));
            using (var executer = db.BeingQueryExecuter())
            {
                var command = executer.GetSqlStringCommand("UPDATE Party SET Name = @name, Balance = @balance, Active = @active, Since = @since WHERE Id = @id");
                command.AddStringParameter("@name", "Gamma", 50);
                command.AddDecimalParameter("@balance", 7.25m);
                command.AddBooleanParameter("@active", false);
                command.AddDateTimeParameter("@since", new DateTime(1960, 1, 2));
                // Uses the nullable overload.
                command.AddInt32Parameter("@id", (int?)1);
                executer.AddCommand(command);
                Assert.Equal(1, executer.ExecuteCommands(false));
            }
            var party = db.SqlQuery<Party>("SELECT * FROM Party").Single();
            Assert.Equal(("Gamma", 7.25m, false, new DateTime(1960, 1, 2)), (party.Name, party.Balance, party.Active, party.Since));
        }

        [Fact]
        public void Attribute_mapping_inserts_and_translates_through_Core_Context()
        {
            // Note is not in PartyDatabase's model, so its table is made by hand.
            db.ExecuteSqlCommand("CREATE TABLE Note (Id integer PRIMARY KEY, Text varchar(50))");
            // A second connection to the same file. It is disposed at the end so the temp folder
            // can be removed.
            var context = Context.Create(new SQLiteConnection("Data Source=" + folder.File("party.db")));
            context.Insert(new Note { Text = "hello" });
            context.Update(new Note { Id = 1, Text = "bye" });
            // Maps rows to Note through its Column attributes. Id comes back as a long.
            var notes = Context.Translate<Note>(db.ExecuteDataTable("SELECT * FROM Note").Select());
            Assert.Equal(1L, notes.Single().Id);
            Assert.Equal("bye", notes.Single().Text);
            context.Connection.Dispose();
        }

        [Fact]
        public void SqlServer_provider_builds_parameterised_commands_without_a_connection()
        {
            IObjectContextAdapter adapter = new SqlPartyDatabase();
            var provider = adapter.ObjectContext.GetTable<Party>().QueryProvider;
            var insert = provider.CreateInsertCommand(NewParty("Alpha"));
            Assert.IsType<SqlCommand>(insert);
            Assert.StartsWith("INSERT INTO", insert.CommandText);
            Assert.Equal("Alpha", insert.Parameters["@Name"].Value);
            var delete = provider.CreateDeleteCommand(new Party { Id = 3 });
            Assert.Contains("@Id", delete.CommandText);
            Assert.Equal(3, delete.Parameters["@Id"].Value);
            // Column and table names are bracket-quoted in the query text.
            Assert.Equal("SELECT MAX([Id]) FROM [Party]", provider.CreateMaxQuery("Id"));
        }
    }
}
