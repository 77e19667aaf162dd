using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Data.Undo;
using Xunit;

namespace Weltezo.Tests
{
    public class DataTests : IDisposable
    {
        [DbObject("Lamps", SupportsXmlSerialization = false)]
        public class Lamp : DbObject
        {
            [DbField("Id", PrimaryKey = true)]
            private int id;

            [DbField("Name", Nullable = true)]
            private string name;

            public string Name
            {
                get => name;
                set { Update("Name", name, value); name = value; }
            }

            public void Set(InsertCommand insert, int id, string name)
            {
                this.id = id;
                this.name = name;
                Insert(insert, "Id", id);
                Insert(insert, "Name", name);
            }
        }

        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly DbConnection connection;

        public DataTests()
        {
            connection = SqliteHelper.CreateDatabase(file);
            using (var transaction = connection.BeginTransaction())
            {
                DbObjectFactory.CreateTable(typeof(TransactionScript), transaction);
                DbObjectFactory.CreateTable(typeof(Transaction), transaction);
                DbObjectFactory.CreateTable(typeof(Lamp), transaction);
                transaction.Commit();
            }
        }

        public void Dispose()
        {
            connection.Dispose();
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
            transaction.Add(script.GetInsert());
            TransactionContext.SetContextTransaction(transaction);
            try
            {
                change(transaction);
            }
            finally
            {
                TransactionContext.ClearTransaction();
            }
            transaction.Run(connection);
            return script;
        }

        private string[] Names() => new DbObjectSelector<Lamp>().Select(connection).Select(l => l.Name).ToArray();

        [Fact]
        public void EntityIsInsertedUpdatedReadBackAndUndone()
        {
            Run(t =>
            {
                using (var insert = new InsertOperation(t, new Lamp())) ((Lamp)insert.NewObject).Set(insert, 1, "spot");
                using (var insert = new InsertOperation(t, new Lamp())) ((Lamp)insert.NewObject).Set(insert, 2, "wash");
            });
            var lamps = new DbObjectSelector<Lamp>().Select(connection);
            var update = Run(t => lamps.ForEach(l => l.Name += " 2"));
            Assert.Equal(new[] { "spot 2", "wash 2" }, Names());
            Assert.Equal("wash 2", new DbObjectSelector<Lamp>(2).Select(connection).Single().Name);

            var log = new DbObjectSelector<Transaction>().Select(connection).Single(l => l.TransactionScriptId == update.TransactionId);
            Run(t => log.RunUndo(op =>
            {
                var undo = (UndoUpdateOperation)op;
                new DbObjectSelector<Lamp>(undo.Id).Select(connection).Single().SetPropertyValue(undo.PropertyId, undo.OldValue);
            }));
            Assert.Equal(new[] { "spot", "wash" }, Names());
        }
        [Fact]
        public void BuildersWriteTheirSqlWithValuesAsParameters()
        {
            Assert.Equal("INSERT OR REPLACE INTO show.Lamps (Id, Name, Made) VALUES (?, ?, CURRENT_TIMESTAMP);",
                new InsertCommand("show", "Lamps").OrReplace().Value("Id", 1).Value("Name", "a").CalculatedValue("Made", "CURRENT_TIMESTAMP").SqlCommand);
            Assert.Equal("UPDATE Lamps SET Name = ?, Id = ? WHERE Id = @id0 AND Name is @id1;",
                new UpdateCommand("Lamps").Value("Name", "b").Value("Id", 2).Where("Id", 1).And("Name", null).SqlCommand);
            Assert.Equal("DELETE FROM Lamps WHERE Id > @id0 OR Name = @id1;", new DeleteCommand("Lamps").Where("Id", ">", 1).Or("Name", "a").SqlCommand);
            var select = new SelectCommand("Lamps", "Id", "Name");
            select.Where(new DbObjectSelector<Lamp>(2));
            Assert.Equal("SELECT Id, Name FROM Lamps WHERE Id = @id0 ORDER BY Name DESC LIMIT 1;", select.OrderByDescending("Name").Limit(1).SqlCommand);
            var sql = new FreeFormCommand("SELECT sql FROM sqlite_master WHERE name = ?");
            sql.Value(null, "Lamps");
            string created = null;
            sql.RunQuery(connection, r => created = r.GetString(0));
            Assert.Equal("CREATE TABLE Lamps (Id integer NOT NULL, Name text, PRIMARY KEY (Id))", created);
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
            transaction.Add(new InsertCommand("Lamps").Value("Id", 2).Value("Name", "b"));
            var error = Assert.Throws<SQLiteException>(() => transaction.Run(connection));
            Assert.Contains("DELETE", error.Message);
            Assert.Equal(new[] { "spot" }, Names());
            Assert.Single(new DbObjectSelector<TransactionScript>().Select(connection));
        }
    }
}
