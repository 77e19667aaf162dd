/*
 * Tests the data layer against a temporary SQLite file. Each test instance creates its own
 * database, with tables built from the stored types' schemas, and deletes it in Dispose. Run wraps
 * a change in a logged Transaction: the script's own insert goes first, the transaction is made
 * the context transaction while the change runs, and only then is it executed on the connection.
 * Select reads rows back into objects marked bound, so the tests can change them inside Run, read
 * them again and undo them from the transaction log. Other tests check the SQL text the command
 * builders produce and the rollback of a failing transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Users;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Data.Undo;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Data;
using Weltezo.Titan.Data.Converters;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor and Dispose give each test a
    /// database of its own.
    /// </summary>
    public class DataTests : IDisposable
    {
        [DbObject("Lamps", SupportsXmlSerialization = false)]
        public class Lamp : DbObject
        {
            [DbField("Id", PrimaryKey = true)]
            private int id;

            [DbField("Name", Nullable = true)]
            private string name;

            public string Name => name;

            /// <summary>
            /// The field values are set on the object and also added to the insert under the column
            /// names given in the DbField attributes. The names passed to Insert must match those
            /// column ids.
            /// </summary>
            public void Set(InsertCommand insert, int id, string name)
            {
                this.id = id;
                this.name = name;
                Insert(insert, "Id", id);
                Insert(insert, "Name", name);
            }
        }

        /// <summary>
        /// The id is fixed at 1, so there is only ever one row, read back with
        /// Select&lt;Dimmer&gt;(1). Level starts at 0.5.
        /// </summary>
        [DbObject("Dimmers", SupportsXmlSerialization = false)]
        public class Dimmer : DbMenuPropertyObject
        {
            [DbField("Id", PrimaryKey = true)]
            private int id = 1;

            [MenuProperty("Level"), DbMenuProperty("Level")]
            private readonly MenuProperty<float> level = new MenuProperty<float>(0.5f);
        }

        /// <summary>
        /// A static constructor runs once, before the first instance. The Try forms avoid
        /// registering a converter twice. For the AcwUserNumber type converter, RegisterConverter
        /// is called only when TryGetConverter finds none.
        /// </summary>
        static DataTests()
        {
            // the host registers how the show's value types are stored
            DbTypeConverter.TryRegisterConverter<AcwColour, AcwColourDbTypeConverter>();
            DbXmlSerialiser.TryRegisterConverter<AcwColour, AcwColourXmlSerialiser>();
            DbXmlSerialiser.TryRegisterConverter<AcwUserNumber, AcwUserNumberXmlSerialiser>();
            if (!DbTypeConverter.TryGetConverter(typeof(AcwUserNumber), out _))
            {
                DbTypeConverter.RegisterConverter(typeof(AcwUserNumber), new AcwUserNumberTypeConverter());
            }
        }

        /// <summary>
        /// The Guid gives every instance a different file name in the temp folder.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly DbConnection connection;

        public DataTests()
        {
            System.Transactions.Transaction.Current = null; // Mono's WCF clients in other tests leave an ambient transaction on the thread
            connection = SqliteHelper.CreateDatabase(file);
            using (var transaction = connection.BeginTransaction())
            {
                // The Transaction and TransactionScript tables are created alongside the test
                // types because every Run writes its log into them. All tables are committed in
                // one transaction.
                foreach (var type in new[] { typeof(TransactionScript), typeof(Transaction), typeof(Lamp), typeof(Dimmer), typeof(DbUserInformation), typeof(DbGroupInformation), typeof(DbSetListInformation) })
                {
                    CreateTable(DbObjectFactory.GetDbSchema(type), transaction);
                }
                transaction.Commit();
            }
        }

        public void Dispose()
        {
            connection.Dispose();
            // The pattern matches the database file and any file named with it as a prefix, such
            // as SQLite's "-journal" file.
            foreach (var path in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(file) + "*"))
            {
                File.Delete(path);
            }
        }

        /// <summary>A logged transaction with the changes that <paramref name="change"/> makes through its context.</summary>
        private TransactionScript Run(Action<Transaction> change)
        {
            var script = new TransactionScript();
            var transaction = new Transaction(script);
            // The script's own insert is added before any change, so the log row comes first in
            // the transaction.
            transaction.Add(script.GetInsert());
            // While this is set, changes made inside the callback are collected into the
            // transaction even without using the argument. The update test changes Legend this
            // way.
            TransactionContext.SetContextTransaction(transaction);
            try
            {
                change(transaction);
            }
            finally
            {
                // The context is cleared even when the change throws. The exception then
                // propagates and nothing is run on the connection.
                TransactionContext.ClearTransaction();
            }
            transaction.Run(connection);
            // Callers use the returned script's TransactionId to find its log row.
            return script;
        }

        /// <summary>The table of a stored type as the engine's database holds it (the engine makes them).</summary>
        private static void CreateTable(DbSchema schema, DbTransaction transaction)
        {
            // Each field becomes "name type" plus NOT NULL and UNIQUE when its attributes call for
            // them. Foreign keys are DEFERRABLE INITIALLY DEFERRED, so SQLite checks them at
            // commit rather than per statement. The primary key lists every key property, and
            // auto-increment keys get ASC.
            var columns = schema.Fields.Select(f => f.Id + " " + f.DbType + (f.Nullable ? "" : " NOT NULL") + (f.FieldAttributeDecoration.Unique ? " UNIQUE" : ""))
                .Concat(schema.Fields.Where(f => !string.IsNullOrEmpty(f.FieldAttributeDecoration.ForeignKeyTable))
                    .Select(f => $"FOREIGN KEY ({f.Id}) REFERENCES {f.FieldAttributeDecoration.ForeignKeyTable}({f.FieldAttributeDecoration.ForeignKeyColumn}) DEFERRABLE INITIALLY DEFERRED"))
                .Concat(new[] { "PRIMARY KEY (" + string.Join(", ", schema.KeyProperties.Select(k => k.Id + (k.FieldAttributeDecoration.AutoIncrement ? " ASC" : ""))) + ")" });
            new FreeFormCommand($"CREATE TABLE {schema.TableId} ({string.Join(", ", columns)});").Run(transaction);
        }

        /// <summary>The stored objects of type T with these key values (all of them with none), read back as bound objects.</summary>
        private List<T> Select<T>(params object[] keyValues) where T : new()
        {
            var schema = DbObjectFactory.GetDbSchema(typeof(T));
            var command = new SelectCommand(schema.TableId, schema.Fields.Select(f => f.Id).ToArray());
            command.Where(new DbObjectSelector<T>(keyValues));
            var result = new List<T>();
            // The callback runs once per returned row. For every schema field it copies
            // reader[field.Id] onto a fresh T.
            command.Run(connection, reader =>
            {
                var item = new T();
                foreach (var field in schema.Fields)
                {
                    // DbObject types load through their own SetFieldFromDatabase, and other types
                    // through the schema field. The object is then marked bound, which the update
                    // and undo tests rely on when they change these objects inside Run.
                    if (item is DbObject dbObject) dbObject.SetFieldFromDatabase(field.Id, reader[field.Id]);
                    else field.SetValueFromDatabase(item, reader[field.Id]);
                }
                ((IDbObject)item).IsBound = true;
                result.Add(item);
            });
            return result;
        }

        private string[] Legends() => Select<DbUserInformation>().Select(u => u.Legend).ToArray();

        private string[] Names() => Select<Lamp>().Select(l => l.Name).ToArray();

        [Fact]
        public void EntityIsInsertedUpdatedReadBackAndUndone()
        {
            Run(t =>
            {
                foreach (var name in new[] { "Anna", "Ben" })
                {
                    // The Id is the name's length, so Anna gets 4 and Ben gets 3. That is why
                    // Select(4) below reads Anna.
                    var info = new AcwUserInformation { Id = name.Length, Legend = name, Halo = new AcwColour(0xff0000), PropertySectionId = "s" };
                    using (var insert = new InsertOperation(t, new DbUserInformation())) ((DbUserInformation)insert.NewObject).LoadInfo(info, insert);
                }
            });
            var users = Select<DbUserInformation>();
            // Each Legend is changed only through the context transaction. Both rows are read back
            // with " 2" appended.
            var update = Run(t => users.ForEach(u => u.Legend += " 2"));
            Assert.Equal(new[] { "Ben 2", "Anna 2" }, Legends());
            var read = (AcwUserInformation)Select<DbUserInformation>(4).Single().GetInfo();
            // No user number was given, so it reads back as AcwUserNumber.Empty. The colour is
            // compared through ToString.
            Assert.Equal(("Anna 2", "s", new AcwColour(0xff0000).ToString(), AcwUserNumber.Empty), (read.Legend, read.PropertySectionId, read.Halo.ToString(), read.UserNumber));

            // The log row of the update is found by matching its TransactionScriptId to the script
            // returned by Run.
            var log = Select<Transaction>().Single(l => l.TransactionScriptId == update.TransactionId);
            Run(t => log.RunUndo(op =>
            {
                // Only legends changed in the update, so every undo operation here is cast to
                // UndoUpdateOperation. The cast re-reads the row by Id and restores OldValue
                // inside a new logged Run.
                var undo = (UndoUpdateOperation)op;
                Select<DbUserInformation>(undo.Id).Single().SetPropertyValue(undo.PropertyId, undo.OldValue);
            }));
            Assert.Equal(new[] { "Ben", "Anna" }, Legends());
        }

        [Fact]
        public void GroupWithMasterLevelAndFixtureLocationsIsInsertedUpdatedAndReadBack()
        {
            var info = new GroupInformation { Id = 7, Legend = "Spots" };
            // The group is stored with a live master level of 0.4 and fixture 3 at (1, 2), read
            // back as LiveLevel 0.4 and YPosition 2.
            info.MasterInfo.Levels[AcwOutputStream.Live].Level = 0.4f;
            info.FixtureLocations.Add(3, new AcwFixtureLocation(3, 1f, 2f));
            Run(t =>
            {
                using (var insert = new InsertOperation(t, new DbGroupInformation())) ((DbGroupInformation)insert.NewObject).LoadInfo(info, insert);
            });
            var group = Select<DbGroupInformation>(7).Single();
            Assert.Equal((0.4f, 2f), (group.MasterInfo.LiveLevel.Level, group.FixtureLocations[3].YPosition));

            var master = new GroupMasterInfo { FadeIn = AcwTimeSpan.FromSeconds(2) };
            master.Levels[AcwOutputStream.Live].Level = 0.6f;
            Run(t =>
            {
                group.MasterInfo = master;
                // The locations are assigned a new dictionary holding fixture 3 plus fixture 4 at
                // (5, 6). The read-back therefore expects keys "3 4", XPosition 5, level 0.6 and a
                // two-second fade.
                group.FixtureLocations = new Dictionary<int, AcwFixtureLocation>(group.FixtureLocations) { [4] = new AcwFixtureLocation(4, 5f, 6f) };
            });
            var read = (GroupInformation)Select<DbGroupInformation>(7).Single().GetInfo();
            Assert.Equal((0.6f, 2f, "3 4", 5f), (read.MasterInfo.LiveLevel.Level, read.MasterInfo.FadeIn.TotalSeconds, string.Join(" ", read.FixtureLocations.Keys), read.FixtureLocations[4].XPosition));
        }

        [Fact]
        public void TracksInsertedIntoASetListAreStored()
        {
            Run(t =>
            {
                using (var insert = new InsertOperation(t, new DbSetListInformation())) ((DbSetListInformation)insert.NewObject).LoadInfo(new AcwSetListInformation { Id = 5, Legend = "Set" }, insert);
            });
            var setList = Select<DbSetListInformation>(5).Single();
            // Inserting tracks 8 and 9 at index 0 of the new, empty set list stores the list [8,
            // 9].
            Run(t => setList.InsertTracks(0, new[] { 8, 9 }));
            Assert.Equal(new[] { 8, 9 }, Select<DbSetListInformation>(5).Single().TrackList);
        }

        [Fact]
        public void MenuPropertyChangesAreStoredOnlyFromOtherAuthorsThanTheDatabase()
        {
            // Disposing the insert straight away stores a Dimmer with its default level of 0.5.
            Run(t => new InsertOperation(t, new Dimmer()).Dispose());
            var dimmer = Select<Dimmer>(1).Single();
            Assert.Equal(0.5f, dimmer.GetPropertyValue<float>("Level"));
            // A value coming from the database side, 0.2, is set first. The Owner's 0.8 set inside
            // Run is what the next read finds.
            dimmer.SetFieldFromDatabase("Level", 0.2);
            Run(t => dimmer.SetPropertyValue("Level", 0.8f, MenuPropertyAuthorCredentials.Owner));
            Assert.Equal(0.8f, Select<Dimmer>(1).Single().GetPropertyValue<float>("Level"));
        }

        [Fact]
        public void BuildersWriteTheirSqlWithValuesAsParameters()
        {
            // Values become ? parameters, while CalculatedValue is written into the SQL as it is.
            // The first argument prefixes the table as show.Lamps.
            Assert.Equal("INSERT OR REPLACE INTO show.Lamps (Id, Name, Made) VALUES (?, ?, CURRENT_TIMESTAMP);",
                new InsertCommand("show", "Lamps").OrReplace().Value("Id", 1).Value("Name", "a").CalculatedValue("Made", "CURRENT_TIMESTAMP").SqlCommand);
            // Where conditions get named parameters numbered in order, @id0 and @id1. A null value
            // is compared with "is" rather than "=".
            Assert.Equal("UPDATE Lamps SET Name = ?, Id = ? WHERE Id = @id0 AND Name is @id1;",
                new UpdateCommand("Lamps").Value("Name", "b").Value("Id", 2).Where("Id", 1).And("Name", null).SqlCommand);
            // The three-argument Where takes the operator, here ">".
            Assert.Equal("DELETE FROM Lamps WHERE Id > @id0 OR Name = @id1;", new DeleteCommand("Lamps").Where("Id", ">", 1).Or("Name", "a").SqlCommand);
            var select = new SelectCommand("Lamps", "Id", "Name");
            select.Where(new DbObjectSelector<Lamp>(2));
            // The selector for Lamp with key 2 turns into "Id = @id0" from the primary key field.
            Assert.Equal("SELECT Id, Name FROM Lamps WHERE Id = @id0 ORDER BY Name DESC LIMIT 1;", select.OrderByDescending("Name").Limit(1).SqlCommand);
        }

        [Fact]
        public void FailedTransactionRollsBack()
        {
            Run(t =>
            {
                using (var insert = new InsertOperation(t, new Lamp())) ((Lamp)insert.NewObject).Set(insert, 1, "spot");
            });
            var script = new TransactionScript();
            var transaction = new Transaction(script);
            transaction.Add(script.GetInsert());
            transaction.Add(new DeleteCommand("Lamps").Where("Id", 1));
            transaction.Add(new InsertCommand("Lamps").Value("Id", 2).Value("Name", "a"));
            // A second insert with Id 2 breaks the primary key, so the whole transaction fails on
            // the connection.
            transaction.Add(new InsertCommand("Lamps").Value("Id", 2).Value("Name", "b"));
            var error = Assert.Throws<SQLiteException>(() => transaction.Run(connection));
            // The expected exception message mentions the DELETE statement.
            Assert.Contains("DELETE", error.Message);
            // Lamp 1 "spot" is still there and the first Id 2 row is gone, so the delete and both
            // inserts were rolled back. Only the first Run's script row remains in the log.
            Assert.Equal(new[] { "spot" }, Names());
            Assert.Single(Select<TransactionScript>());
        }
    }
}
