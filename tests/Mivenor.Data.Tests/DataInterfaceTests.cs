/*
 * Drives DataInterface against the connection string named 'Data' in App.config. It covers text
 * commands with list or dictionary parameters, query objects for insert, select, update and
 * delete, transactions, held result tables and sets, stored procedures and provider lookup. The
 * constructor deletes the Data.db file and creates Orders and Lines, and Dispose closes the
 * interface. The assembly attribute turns off parallel runs, because every fact uses that one
 * file. AddOrders seeds two orders and three lines for the facts that read data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Mivenor.Data;
using Mivenor.Data.Query;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mivenor.Data.Tests
{
    /// <summary>
    /// The data interface over the SQL Server stand-in named by App.config; every test starts from a new database.
    /// </summary>
    public class DataInterfaceTests : IDisposable
    {
        private readonly DataInterface _db;

        public DataInterfaceTests()
        {
            // Removing Data.db from the test folder first means the tables created next cannot
            // clash with an earlier run.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data.db"));
            _db = Open();
            // Both CREATE statements go in one batch. The false flag, as the transaction fact
            // shows, runs it outside a transaction.
            _db.ExecuteCommand(@"CREATE TABLE Orders (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50), Total int)
                CREATE TABLE Lines (Id int IDENTITY(1,1) PRIMARY KEY, OrderId int, Qty int)", false);
        }

        public void Dispose()
        {
            _db.Dispose();
        }

        private static DataInterface Open()
        {
            return new DataInterface(ConfigurationManager.ConnectionStrings["Data"]);
        }

        /// <summary>
        /// Builds an input parameter through the connected provider, keeping the '@' prefix as
        /// written.
        /// </summary>
        private IDbDataParameter P(string name, object value)
        {
            return _db.Provider.GetParameter(name, value, ParameterDirection.Input);
        }

        /// <summary>
        /// Reads one column from every row in order into an array that Assert.Equal can compare.
        /// </summary>
        private static object[] Values(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        private void AddOrders()
        {
            // The identity column gives the orders Ids 1 and 2, which the lines' OrderId values
            // refer to: order 1 has lines of Qty 2 and 3, and order 2 has one of Qty 4.
            _db.ExecuteCommand(@"INSERT INTO Orders (Name, Total) VALUES ('a', 5) INSERT INTO Orders (Name, Total) VALUES ('b', 7)
                INSERT INTO Lines (OrderId, Qty) VALUES (1, 2) INSERT INTO Lines (OrderId, Qty) VALUES (1, 3) INSERT INTO Lines (OrderId, Qty) VALUES (2, 4)", false);
        }

        [Fact]
        public void TextCommandsTakeListAndDictionaryParameters()
        {
            const string insert = "INSERT INTO Orders (Name, Total) VALUES (@name, @total)";
            Assert.Equal(1, _db.ExecuteCommand(insert, false, new List<IDbDataParameter> {P("@name", "a"), P("@total", 5)}));
            // The dictionary overload maps names to values. Passing true runs the command in a
            // transaction that commits on success.
            Assert.Equal(1, _db.ExecuteCommand(insert, true, new Dictionary<string, object> {{"@name", "b"}, {"@total", 7}}));

            var table = _db.GetTable("SELECT Name FROM Orders WHERE Total > @min ORDER BY Name", "Orders", new List<IDbDataParameter> {P("@min", 1)});
            Assert.Equal(new object[] {"a", "b"}, Values(table, "Name"));
            // GetSet loads one table per result set, named in the given order. Lines is empty here
            // because nothing was inserted into it.
            var set = _db.GetSet("SELECT * FROM Orders WHERE Total = @total SELECT * FROM Lines", "set", new List<string> {"Orders", "Lines"},
                new Dictionary<string, object> {{"@total", 7}});
            Assert.Equal(new object[] {"b"}, Values(set.Tables["Orders"], "Name"));
            Assert.Equal(0, set.Tables["Lines"].Rows.Count);
            // The sum 5+7 comes back boxed as the int 12.
            Assert.Equal(12, _db.GetValue("SELECT SUM(Total) FROM Orders WHERE Name <> @name", new List<IDbDataParameter> {P("@name", "c")}));
        }

        [Fact]
        public void FailingCommandRaisesDataInterfaceExceptionWithTextAndParameters()
        {
            // The exception message must contain the command text and each parameter written as
            // '@name = [value]'.
            var e = Assert.Throws<DataInterfaceException>(() =>
                _db.GetTable("SELECT Missing FROM Orders WHERE Name = @name", "Orders", new List<IDbDataParameter> {P("@name", "a")}));
            Assert.Contains("SELECT Missing FROM Orders WHERE Name = @name", e.Message);
            Assert.Contains("@name = [a]", e.Message);
        }

        [Fact]
        public void QueryObjectsInsertSelectUpdateAndDelete()
        {
            // QueryList chains Add calls to build column and value lists, and the Literal casts
            // turn C# values into SQL constants.
            var columns = new QueryList().Add(InsertColumn.Named("Name")).Add(InsertColumn.Named("Total"));
            Assert.Equal(1, _db.ExecuteCommand(Insert.Query(Table.From("Orders"), columns, new QueryList().Add((Literal) "a").Add((Literal) 5)), false, null));
            // Without a column list, the values fill the columns after the identity Id in table
            // order: Name, then Total.
            Assert.Equal(1, _db.ExecuteCommand(Insert.Query(Table.From("Orders"), new QueryList().Add((Literal) "b").Add((Literal) 7)), true, null));

            var update = new Update(Table.From("Orders"), new QueryList().Add(AssignmentColumn.Named("Total").Set((Literal) 9)),
                Where.Criteria(Criterion.Column("Name", "Orders").EqualTo((Literal) "a")));
            Assert.Equal(1, _db.ExecuteCommand(update, true, null));
            var select = Select.Query(Table.From("Orders"), Column.Named("Name").OwnedBy("Orders"), Column.Named("Total").OwnedBy("Orders"));
            select.Qualifiers.Add(Where.Criteria(Criterion.Column("Total", "Orders").GreaterThan((Literal) 6)));
            // After the update, 'a' has Total 9 and 'b' keeps 7; both exceed 6, so both rows are
            // returned.
            Assert.Equal(new object[] {9, 7}, Values(_db.GetTable(select, "Orders", null), "Total"));

            Assert.Equal(1, _db.ExecuteCommand(new Delete(Table.From("Orders"), Where.Criteria(Criterion.Column("Name", "Orders").EqualTo((Literal) "b"))), false, null));
            // COUNT(*) is built as a function over a column named '*'. After the delete, one row
            // remains.
            Assert.Equal(1, _db.GetValue(Select.Query(Table.From("Orders"), Function.Named("COUNT", Column.Named("*"))), null));
        }

        [Fact]
        public void InsertOutputsItsGeneratedKeyIntoATableVariable()
        {
            AddOrders();
            // The batch declares a table variable Keys with a nullable int Id, inserts 'c' while
            // outputting the new Id into Keys, and then selects Keys back as the only result
            // table.
            var batch = new QueryList()
                .Add(new TableVariable(Table.Variable("Keys"), new QueryList().Add(SchemaColumn.Column("Id").Type(typeof(int?)))))
                .Add(Insert.Query(Table.From("Orders"), new QueryList().Add(InsertColumn.Named("Name")), new QueryList().Add((Literal) "c"))
                    .Outputs(new QueryList().Add(Column.Named("Id")), "Keys"))
                .Add(Select.Query(Table.Variable("Keys"), Column.Named("*")));
            var set = _db.ExecuteCommandWithSetResult(batch, true, null, "keys", new List<string> {"Keys"});
            // AddOrders used Ids 1 and 2, so the new row gets 3.
            Assert.Equal(new object[] {3}, Values(set.Tables["Keys"], "Id"));
        }

        [Fact]
        public void AbortedTransactionLeavesTheDataAsItWas()
        {
            // A factory, so each of the three uses below gets its own query objects: an insert of
            // 'x' followed by a severity-16 RAISERROR that fails the command.
            Func<IQueryObject> batch = () => new QueryList()
                .Add(Insert.Query(Table.From("Orders"), new QueryList().Add(InsertColumn.Named("Name")), new QueryList().Add((Literal) "x")))
                .Add(new RaiseError((Literal) "stop", (Literal) 16, (Literal) 1));

            Assert.Throws<DataInterfaceException>(() => _db.ExecuteCommand("SELECT * FROM NoSuchTable", false));
            // In a transaction the failing batch rolls back its insert, so the count stays at 0.
            Assert.Throws<DataInterfaceException>(() => _db.ExecuteCommand(batch(), true, null));
            Assert.Equal(0, _db.GetValue("SELECT COUNT(*) FROM Orders"));

            // The batch runs, but its second result, names, cannot be loaded into the first one's integer Total.
            var totals = new QueryList().Add(((QueryList) batch()).First())
                .Add(Select.Query(Table.From("Orders"), Column.Named("Total")))
                .Add(Select.Query(Table.From("Orders"), Column.Named("Name").As("Total")));
            // Loading two tables both named Orders fails, and the transaction is expected to undo
            // the insert that has already run.
            Assert.Throws<DataInterfaceException>(() => _db.ExecuteCommandWithSetResult(totals, true, null, "set", new List<string> {"Orders", "Orders"}));
            Assert.Equal(0, _db.GetValue("SELECT COUNT(*) FROM Orders"));
            // Without a transaction, the insert that ran before the raised error stays, so the
            // count becomes 1.
            Assert.Throws<DataInterfaceException>(() => _db.ExecuteCommand(batch(), false, null));
            Assert.Equal(1, _db.GetValue("SELECT COUNT(*) FROM Orders"));
        }

        [Fact]
        public void HeldSetsAreRelatedFilteredExtractedCountedAndRemoved()
        {
            AddOrders();
            // CacheResults makes GetTable keep each result under its table name, which the later
            // by-name calls depend on.
            _db.CacheResults = true;
            _db.GetTable("SELECT * FROM Orders", "Orders");
            _db.GetTable("SELECT * FROM Lines", "Lines");

            // CreateDataSet gathers held tables under a set name and returns false once that name
            // is taken.
            Assert.True(_db.CreateDataSet("set", "Orders", "Lines"));
            Assert.False(_db.CreateDataSet("set"));
            // Relates Orders.Id to Lines.OrderId as 'OrderLines', so the first order, Id 1, has
            // two child lines.
            Assert.True(_db.AddRelationToDataSet("set", "OrderLines", "Orders", "Lines", "Id", "OrderId", false));
            Assert.Equal(2, _db.GetSet("set").Tables["Orders"].Rows[0].GetChildRows("OrderLines").Length);
            Assert.Equal(new object[] {4}, _db.GetRowsByFilter("Qty > 3", "Lines").Select(r => r["Qty"]));

            // Copies the Lines rows that match the filter into a new held table, FirstLines, while
            // Lines keeps all three rows.
            _db.ExtractTableByFilter("OrderId = 1", "Lines", "FirstLines");
            Assert.Equal(new object[] {2, 3}, _db.GetValuesByColumn("FirstLines", "Qty"));
            Assert.Equal(3, _db.RecordsInTable("Lines"));

            // After removal, lookups by those names throw KeyNotFoundException. Orders and Lines
            // stay held, so a new set can still be built from them.
            _db.RemoveTable("FirstLines");
            _db.RemoveSet("set");
            Assert.Throws<KeyNotFoundException>(() => _db.GetTable("FirstLines"));
            Assert.Throws<KeyNotFoundException>(() => _db.GetSet("set"));
            Assert.True(_db.CreateDataSet("again", "Orders", "Lines"));
        }

        [Fact]
        public void RegisteredProceduresTakePositionalValues()
        {
            AddOrders();
            _db.ExecuteCommand("CREATE PROCEDURE OrdersOver @min numeric(9,2), @name nvarchar(50) AS SELECT Name FROM Orders WHERE Total > @min AND Name <> @name", false);
            // Before AddProcedure, the name is not known as a procedure, so passing positional
            // values fails.
            Assert.Throws<DataInterfaceException>(() => _db.GetTable("OrdersOver", "Orders", 0, "b"));

            // Once registered, values bind by position: @min gets 0 and @name gets 'b', leaving
            // only 'a'.
            _db.AddProcedure("OrdersOver");
            Assert.Equal(new object[] {"a"}, Values(_db.GetTable("OrdersOver", "Orders", 0, "b"), "Name"));
            // Too few values fails instead of leaving @name unset.
            Assert.Throws<DataInterfaceException>(() => _db.GetTable("OrdersOver", "Orders", 0));

            // A second interface on the same database registers every procedure at once. Totals
            // over 6, excluding 'a', leave only 'b'.
            using (var other = Open())
            {
                other.AddAllProcedures();
                Assert.Equal("b", other.GetValue("OrdersOver", 6, "a"));
            }
        }

        [Fact]
        public void GetProviderCreatesTheNamedProvider()
        {
            // Providers are looked up by assembly-qualified type name, and an unknown name
            // surfaces as DataInterfaceException.
            Assert.IsType<MSSQL9Provider>(DatabaseProviderFactory.GetProvider(typeof(MSSQL9Provider).AssemblyQualifiedName));
            Assert.Throws<DataInterfaceException>(() => DatabaseProviderFactory.GetProvider("Mivenor.Data.NoSuchProvider, Mivenor"));
        }

        [Fact]
        public void RaisedErrorWithState14IsAConcurrencyException()
        {
            // A raised error with state 14 becomes a ConcurrencyException whose Table property
            // holds the error message.
            var e = Assert.Throws<ConcurrencyException>(() => _db.ExecuteCommand(new RaiseError((Literal) "Orders", (Literal) 16, (Literal) 14), true, null));
            Assert.Equal("Orders", e.Table);
        }
    }
}
