/*
 * Checks that query objects translate to T-SQL through MSSQL9Visitor, with line breaks shown as
 * bars so each expected string stays on one line. Shared builders produce a joined, filtered,
 * grouped select and a batch of declare, insert, update, delete and if statements. The tests
 * compare their SQL, then reuse the same builders to show that both XML round trips keep that SQL
 * intact. The parameterizer tests check that literals become numbered parameters, that domain
 * properties resolve to mapped columns through a map index, and that nothing is printed to the
 * console.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Xunit;

namespace Mivenor.Query.Tests
{
    public class QueryTests
    {
        static string Sql(IQueryObject query)
        {
            // Translation separates lines with CRLF. Turning each into a bar makes line-break
            // positions visible, so a leading bar in an expected string means the fragment starts
            // on a new line.
            return new MSSQL9Visitor().Translate(query).Replace("\r\n", "|");
        }

        static Criterion Col(string name, string owner)
        {
            return Criterion.Column(name, owner);
        }

        static QueryList List(params IQueryObject[] items)
        {
            return items.ToQueryList();
        }

        /// <summary>
        /// Exercises every join form: the InnerJoin and LeftJoin helpers, and From plus
        /// JoinInstruction for right and full outer joins. An inner join prints as a bare JOIN, and
        /// joined tables print their alias without AS, unlike the FROM table.
        /// </summary>
        static Select JoinedSelect()
        {
            var select = Select.Query(
                Table.From("Orders").As("o").Join(
                    Table.InnerJoin("Customers").As("c").On(Col("CustomerId", "o").EqualTo(Column.Named("Id").OwnedBy("c"))),
                    Table.LeftJoin("Lines").As("l").On(Col("OrderId", "l").EqualTo(Column.Named("Id").OwnedBy("o"))),
                    Table.From("Notes").As("n").On(Col("OrderId", "n").EqualTo(Column.Named("Id").OwnedBy("o"))).JoinInstruction(JoinType.Right),
                    Table.From("Tags").As("t").On(Col("OrderId", "t").EqualTo(Column.Named("Id").OwnedBy("o"))).JoinInstruction(JoinType.FullOuter)),
                List(Column.Named("Name").OwnedBy("c").As("Customer"), Function.Named("COUNT", Column.Named("*")).As("Lines")));
            // TOP takes a Literal and is printed in parentheses, as TOP (10).
            select.TopClause = new Top { Count = (Literal)10 };
            // Within one CriteriaClause each criterion carries the conjunction linking it to the
            // one before. Or() on the second criterion prints OR and the rest print AND. The whole
            // clause is bracketed and joined to the next clause by the SearchCriteria's Or.
            var where = new SearchCriteria()
                .And(new CriteriaClause(Col("Total", "o").GreaterThan((Literal)5), Col("Total", "o").LessOrEqualThan((Literal)100).Or(),
                                        Col("Id", "o").In(List((Literal)1, (Literal)2)), Col("Id", "o").Between((Literal)1).And((Literal)9)))
                .Or(new CriteriaClause(Col("Name", "c").Like((Literal)"'A%'")));
            var group = new Group();
            group.ColumnList.Add(Column.Named("Name").OwnedBy("c"));
            // Qualifiers print in the order added: WHERE, then GROUP BY, then ORDER BY. Descending
            // takes the column name and then its owner.
            select.Qualifiers.Add(Where.Criteria(where)).Add(group).Add(Order.By().Descending("Name", "c"));
            return select;
        }

        /// <summary>
        /// The order of these statements matches the expected strings in StatementsTranslateToTSql
        /// one for one. The same list is also appended to for the XML round trip, so changing it
        /// changes both tests.
        /// </summary>
        static QueryList Statements()
        {
            // In the IfBlock's else branch, a SearchCriteria with no clauses produces no WHERE, so
            // that branch prints a plain DELETE FROM Orders.
            return List(
                Variable.Declare("n", typeof(int)),
                Variable.Named("n").Set(Select.Query(Table.From("Orders"), Function.Named("COUNT", Column.Named("*")))),
                new TableVariable(Table.Variable("Keys"), List(SchemaColumn.Named("Id").Type(typeof(int)))),
                Insert.Query(Table.From("Orders"), List((Literal)1, Variable.Named("n"))),
                Insert.Query(Table.From("Orders"), List(InsertColumn.Named("Id")), List((Literal)1)).Outputs(List(Column.Named("Id")), "Keys"),
                Insert.Query(Table.Variable("Keys"), Select.Query(Table.From("Orders"), Column.Named("Id"))),
                new Update(Table.From("Orders"), List(new AssignmentColumn("Total").Set((Literal)3)), Where.Criteria(Col("Id", "").EqualTo((Literal)7))),
                new Update(Table.From("Orders"), List(new AssignmentColumn("Total").Set(Variable.Named("n"))), Where.Criteria(Col("Id", "").EqualTo((Literal)7)))
                    .Outputs(List(Column.Named("Total")), "Keys"),
                new Delete(Table.From("Orders"), Where.Criteria(Col("Id", "").EqualTo((Literal)7))),
                new Delete(Table.From("Orders"), Where.Criteria(Col("Id", "").EqualTo((Literal)7))).Outputs(List(Column.Named("Id")), "Keys"),
                new IfBlock
                {
                    Criteria = Col("n", "").EqualTo((Literal)0),
                    ActionIfTrue = new RaiseError((Literal)"gone", (Literal)16, (Literal)14),
                    ActionIfFalse = new Delete(Table.From("Orders"), Where.Criteria(new SearchCriteria()))
                });
        }

        [Fact]
        public void SelectTranslatesColumnsJoinsCriteriaGroupOrderAndTop()
        {
            // Function results in a select list are bracketed, as in ( COUNT(*) ), and column
            // aliases are printed in square brackets.
            Assert.Equal(
                "|SELECT TOP (10) [c].[Name] AS [Customer], ( COUNT(*) ) AS [Lines] |FROM Orders AS o " +
                "|JOIN Customers c ON ( [o].[CustomerId] = [c].[Id] ) |LEFT JOIN Lines l ON ( [l].[OrderId] = [o].[Id] ) " +
                "|RIGHT JOIN Notes n ON ( [n].[OrderId] = [o].[Id] ) |FULL OUTER JOIN Tags t ON ( [t].[OrderId] = [o].[Id] ) " +
                "|WHERE ( [o].[Total] > 5 OR [o].[Total] <= 100 AND [o].[Id] IN (1, 2) AND [o].[Id] BETWEEN 1 AND 9 ) OR ( [c].[Name] like 'A%' ) " +
                "GROUP BY [c].[Name] |ORDER BY [c].[Name] DESC",
                Sql(JoinedSelect()));
        }

        [Fact]
        public void PagedSelectNumbersRowsInADerivedTable()
        {
            var select = Select.Query(Table.From("Orders"), List(Column.Named("Id").OwnedBy("Orders"), Column.Named("Total").OwnedBy("Orders")));
            // Page index 3 with size 20 selects rows 41 to 60: the start is (3 - 1) × 20 + 1 = 41
            // and the end is 3 × 20 = 60.
            select.Qualifiers.Add(Page.PageSize(20).PageIndex(3)).Add(Order.By().Descending("Total", "Orders"));

            // Paging wraps the query in a derived table. The inner select aliases each column as
            // owner.name and numbers rows with ROW_NUMBER over the ORDER BY. The outer select
            // filters on RowNumber and sorts again by the aliased column.
            const string paged =
                "|SELECT  [Orders.Id], [Orders.Total] |FROM ( |SELECT  [Orders].[Id] AS [Orders.Id], [Orders].[Total] AS [Orders.Total], " +
                "ROW_NUMBER() OVER(|ORDER BY [Orders].[Total] DESC) AS RowNumber |FROM Orders  ) Orders1 " +
                "|WHERE ( [RowNumber] BETWEEN 41 AND 60 ) |ORDER BY [Orders.Total] DESC";

            Assert.Equal(paged, Sql(select));
            // A second translation of the same select must give identical text, so translating
            // once must not change anything that shows up in the SQL.
            Assert.Equal(paged, Sql(select));

            // Only columns can be renumbered: a function in a paged select is an error, not a gap in the SQL.
            var measured = Select.Query(Table.From("Orders"), Column.Named("Id").OwnedBy("Orders"), Function.Named("LEN", Column.Named("Name")));
            measured.Qualifiers.Add(Page.PageSize(20).PageIndex(1));
            Assert.Throws<InvalidCastException>(() => Sql(measured));
        }

        [Fact]
        public void PagedSelectWithAnAliasClosesItsBracket()
        {
            // With an alias, the whole paged query is wrapped in brackets and the alias follows
            // the closing bracket. Page index 1 gives rows 1 to 20.
            var select = Select.Query(Table.From("Orders"), Column.Named("Id").OwnedBy("Orders")).As("x");
            select.Qualifiers.Add(Page.PageSize(20).PageIndex(1));

            var sql = Sql(select);
            Assert.StartsWith("( |SELECT  [Orders.Id]", sql);
            Assert.EndsWith("|WHERE ( [RowNumber] BETWEEN 1 AND 20 ) ) x", sql);
        }

        [Fact]
        public void StatementsTranslateToTSql()
        {
            // The spacing between a declared name and its type is part of the expected text, as
            // are the missing leading bars on the two DELETE lines and the IF line, so formatting
            // changes fail here.
            Assert.Equal(new[]
            {
                "|DECLARE @n      int",
                "|SET @n = (|SELECT  COUNT(*) |FROM Orders )",
                "|DECLARE @Keys TABLE ( [Id]    int )",
                "|INSERT INTO Orders | Values(1, @n)",
                "|INSERT INTO Orders ([Id]) |OUTPUT [INSERTED].[Id] INTO @Keys| Values(1)",
                "|INSERT @Keys | |SELECT  [Id] |FROM Orders ",
                "|UPDATE Orders SET [Total] = 3|WHERE ( [Id] = 7 )",
                "|UPDATE Orders SET [Total] = @n|OUTPUT [INSERTED].[Total] INTO @Keys|WHERE ( [Id] = 7 )",
                "DELETE FROM Orders  |WHERE ( [Id] = 7 )",
                "DELETE FROM Orders |OUTPUT [DELETED].[Id] INTO @Keys |WHERE ( [Id] = 7 )",
                "IF ( [n] = 0 )| BEGIN|RAISERROR('gone',16,14)| END| ELSE| BEGIN|DELETE FROM Orders  | END"
            }, Statements().Select(Sql));
        }

        [Fact]
        public void DeclarationsAndAssignmentsInOneBatchAreSeparateStatements()
        {
            // In a batch, each statement is followed by a space before its line break and a SET
            // value is bracketed. Plain variables listed together are joined by commas instead.
            Assert.Equal("|DECLARE @n      int |SET @n = (1) |DECLARE @m      int",
                         Sql(List(Variable.Declare("n", typeof(int)), Variable.Named("n").Set((Literal)1), Variable.Declare("m", typeof(int)))));
            Assert.Equal("@n, @m", Sql(List(Variable.Named("n"), Variable.Named("m"))));
        }

        [Fact]
        public void ClausesAndCriteriaCarryTheirConjunctions()
        {
            // Two clauses joined by SearchCriteria.And / Or.
            var two = new SearchCriteria().And(new CriteriaClause(Col("a", "").EqualTo((Literal)1)))
                                          .Or(new CriteriaClause(Col("b", "").EqualTo((Literal)2)));
            Assert.Equal("( [a] = 1 ) OR ( [b] = 2 )", Sql(two));

            // As the repository builds them: And() on every criterion.
            var anded = new CriteriaClause(new IClause[] { Col("a", "").EqualTo((Literal)1).And(), Col("b", "").EqualTo((Literal)2).And() }.ToList());
            Assert.Equal("( [a] = 1 AND [b] = 2 )", Sql(anded));

            // As SelectBuilder builds them: no conjunction at all.
            var plain = new CriteriaClause(new[] { "a", "b" }.Select(n => (IClause)Col(n, "x").EqualTo(Column.Named(n).OwnedBy("y"))));
            Assert.Equal("( [x].[a] = [y].[a] AND [x].[b] = [y].[b] )", Sql(plain));

            // Combined with &, as the repository adds its key clause to the caller's criteria.
            SearchCriteria combined = Col("Id", "").EqualTo((Literal)7).ToClause() & new SearchCriteria(Col("c", "").EqualTo((Literal)3));
            // The & operator nests: the key clause and the caller's criteria each keep their own
            // brackets, and the combination is bracketed once more.
            Assert.Equal("( ( [Id] = 7 ) AND ( ( [c] = 3 ) ) )", Sql(combined));
        }

        [Fact]
        public void TableJoinedOnCriteriaWithoutAJoinTypeIsInnerJoined()
        {
            // With no JoinInstruction, a table given On criteria is inner-joined and printed as a
            // bare JOIN. With no aliases, the table names qualify the columns.
            var table = Table.From("Orders").Join(Table.From("Lines").On(Col("OrderId", "Lines").EqualTo(Column.Named("Id").OwnedBy("Orders"))));
            Assert.Equal("Orders |JOIN Lines ON ( [Lines].[OrderId] = [Orders].[Id] )", Sql(table));
        }

        [Fact]
        public void ParameterizeTurnsLiteralsIntoSharedParameters()
        {
            var select = Select.Query(Table.From("Orders"), Column.Named("Id"));
            // Equal literal values share one parameter, so both 7s become @param1. Comparing
            // NotEqualTo with DBNull prints IS NOT NULL and uses no parameter.
            select.Qualifiers.Add(Where.Criteria(new CriteriaClause(Col("Id", "").EqualTo((Literal)7), Col("Total", "").GreaterThan((Literal)7),
                                                                    Col("Name", "").EqualTo((Literal)"x"), Col("Note", "").NotEqualTo((Literal)DBNull.Value))));
            var group = new Group();
            group.ColumnList.Add(Column.Named("Id"));
            select.Qualifiers.Add(group);
            // A null literal in an insert stays as NULL in the SQL and takes no parameter, unlike
            // the string x, which reuses @param2.
            var insert = Insert.Query(Table.From("Orders"), List(InsertColumn.Named("Name"), InsertColumn.Named("Note")), List((Literal)"x", ((object)null).Literal()));
            var batch = List(Variable.Declare("n", typeof(int)), select, insert);
            var provider = new MSSQL9Provider();
            // Console output is captured and restored around the call so the test can assert that
            // parameterizing prints nothing.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);

            // Parameterize rewrites the batch's literals in place, which is why the Sql call below
            // shows parameter names. No map index is passed; this batch refers only to columns.
            var parameters = provider.GetParameterizer().Parameterize(batch, provider, null);

            Console.SetOut(console);
            Assert.Equal("", printed.ToString());
            Assert.Equal("|DECLARE @n      int |SELECT  [Id] |FROM Orders |WHERE ( [Id] = @param1 AND [Total] > @param1 AND [Name] = @param2 AND [Note] IS NOT NULL ) " +
                         "GROUP BY [Id] |INSERT INTO Orders ([Name], [Note]) | Values(@param2, NULL)", Sql(batch));
            // One parameter per distinct value is returned, in order of first use: 7 as @param1,
            // then x as @param2.
            Assert.Equal(new object[] { "@param1", 7, "@param2", "x" }, parameters.SelectMany(p => new[] { p.ParameterName, p.Value }));
        }

        public class Customer
        {
            public string Name { get; set; }
        }

        [Fact]
        public void ParameterizeMapsDomainPropertiesToTheirColumns()
        {
            // The map ties Customer.Name to the CustomerName column of the Customers source under
            // repository Shop. The MapIndex wrapped in a RepositoryMapIndex is what the
            // parameterizer searches for that column.
            var map = new BindingMap { RepositoryName = "Shop", TargetType = typeof(Customer), TargetName = "Customer" };
            map.AddSource(new SourceMap { SourceName = "Customers", SourceType = SourceMapType.Parent });
            map.AddAssignment(new MemberAssignment { Source = new AssignmentPoint(false, "Customers", "CustomerName"), Target = new AssignmentPoint(false, "Customer", "Name") });
            var index = new MapIndex();
            index.AddBindingMap(map);
            var select = Select.Query(Table.From("Customers"), Column.Named("*"));
            select.Qualifiers.Add(Where.Criteria(new DomainCriterion<Customer>().Property(c => c.Name).EqualTo((Literal)"Ann")));
            var provider = new MSSQL9Provider();

            // The domain property becomes [Customers].[CustomerName], qualified by the source
            // name, and the literal becomes @param1.
            provider.GetParameterizer().Parameterize(select, provider, new RepositoryMapIndex(index, "Shop"));

            Assert.Equal("|SELECT  * |FROM Customers |WHERE ( [Customers].[CustomerName] = @param1 )", Sql(select));

            // A property with no map fails the call instead of leaving the criterion without a field.
            var unmapped = Select.Query(Table.From("Customers"), Column.Named("*"));
            unmapped.Qualifiers.Add(Where.Criteria(Criterion.Property("Name").EqualTo((Literal)"Ann")));
            Assert.ThrowsAny<Exception>(() => provider.GetParameterizer().Parameterize(unmapped, provider, new RepositoryMapIndex(index, "Shop")));
        }

        [Fact]
        public void QueryObjectsReadBackFromXmlIntoTheSameSql()
        {
            var length = new Criterion { Field = Function.Named("LEN", Column.Named("Name")) };
            // The batch holds all of Statements(), the joined select and a clause on
            // function-based criteria, so one round trip covers each kind of query object used in
            // these tests.
            var batch = Statements().Add(JoinedSelect()).Add(new CriteriaClause(length.LessThan((Literal)9), length.GreaterThan((Literal)1)));
            // Writing the XML to text and parsing it back makes the reader work from serialized
            // text rather than the in-memory elements.
            var element = XElement.Parse(batch.GetXElementRepresentation().ToString());

            var read = (QueryList)new QueryList().ParseXElement(element);

            Assert.Equal(Sql(batch), Sql(read));

            // An assignment column whose value was never set reads back unset.
            var unset = (AssignmentColumn)new AssignmentColumn().ParseXElement(new AssignmentColumn("Total").GetXElementRepresentation());
            Assert.Equal("Total", unset.Name);
            Assert.IsType<NullQueryObject>(unset.Value);
        }

        [Fact]
        public void SearchCriteriaRoundTripThroughXmlSerializer()
        {
            var criteria = new SearchCriteria().And(new CriteriaClause(Col("a", "t").EqualTo((Literal)1), Col("b", "t").Like((Literal)"'x%'").Or()))
                                               .And(new CriteriaClause(Col("c", "t").Between((Literal)1).And((Literal)2)));
            // XmlSerializer is a separate path from GetXElementRepresentation. The expected SQL
            // checks that per-criterion Or(), clause-level And and both between bounds survive it.
            var serializer = new XmlSerializer(typeof(SearchCriteria));
            var writer = new StringWriter();
            serializer.Serialize(writer, criteria);

            var read = (SearchCriteria)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("( [t].[a] = 1 OR [t].[b] like 'x%' ) AND ( [t].[c] BETWEEN 1 AND 2 )", Sql(read));
        }
    }
}
