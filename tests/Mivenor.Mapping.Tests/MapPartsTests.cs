/*
 * Checks parts of the mapping layer one at a time. A binding map's XML form has to survive a
 * second parse and write unchanged. A record collection adds columns from a source map and finds
 * rows by assignment values. The regex and option validators are used through IValidator. Each
 * test builds its own objects, so no test depends on another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Relational.Binding;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Record;
using Xunit;

namespace Mivenor.Mapping.Tests
{
    public class MapPartsTests
    {
        [Fact]
        public void AMapWrittenToXmlReadsBackTheSame()
        {
            var file = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Maps", "Order.map.xml"));
            // The comparison is between two generated forms, not against the loaded file. Only a
            // parse of generated XML has to reproduce itself, so formatting in the file itself
            // does not matter.
            var written = ((BindingMap)new BindingMap().ParseXElement(file)).GetXElementRepresentation();
            var rewritten = ((BindingMap)new BindingMap().ParseXElement(written)).GetXElementRepresentation();

            Assert.Equal(written.ToString(), rewritten.ToString());
            Assert.Equal(3, written.Elements("source").Elements("assignment").Count());
            // The third and fourth child elements must be the two relationship elements in this
            // order, so element order in the written map is part of what is checked.
            Assert.Equal(new[] { "oneToMany", "manyToMany" }, new[] { written.Elements().ElementAt(2).Name.LocalName, written.Elements().ElementAt(3).Name.LocalName });
        }

        [Fact]
        public void ARecordTableTakesASourcesMissingColumnsAndFindsItsRows()
        {
            var table = new DataTable("Tags");
            table.Columns.Add("TagId", typeof(int));
            // The table starts with only TagId. ReadSchema adds Name from the Tags source and
            // keeps the existing column first, as the asserted column order shows.
            new DataRecordCollection(table).ReadSchema(new TagMap().GetMap().Sources["Tags"]);
            Assert.Equal(new[] { "TagId", "Name" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            var rows = new DataTable("Tags");
            // The column is named source dot field, which is the form an AssignmentPoint for
            // source Tags and field Name is matched against.
            rows.Columns.Add("Tags.Name");
            rows.Rows.Add("red");
            rows.Rows.Add("blue");
            var tags = new DataRecordCollection(rows);
            // Only the second row holds blue, so the lookup returns exactly one record, the one at
            // index 1.
            var blue = tags.GetRecordByAssignmentValues(new Dictionary<IAssignmentPoint, object> { { new AssignmentPoint(false, "Tags", "Name"), "blue" } });
            Assert.Equal(tags[1], blue.Single());
            Assert.True(tags.IndexOf(blue[0]) == 1 && tags.Contains(blue[0]));
            var copy = new IRecord[2];
            tags.CopyTo(copy, 0);
            Assert.Equal(tags[1], copy[1]);
        }

        /// <summary>
        /// Each row gives one value the requirement accepts and one it rejects for the pattern \d+.
        /// ExactMatch rejects 42a for its trailing letter. SingleMatch accepts a42 but rejects 4 2
        /// with its two digit runs. AnyMatch accepts 4 2 but rejects ab, which has no digit.
        /// </summary>
        [Theory]
        [InlineData(RegexRequirement.ExactMatch, "42", "42a")]
        [InlineData(RegexRequirement.SingleMatch, "a42", "4 2")]
        [InlineData(RegexRequirement.AnyMatch, "4 2", "ab")]
        public void RegexValidatorAppliesItsRequirement(RegexRequirement requirement, string accepted, string rejected)
        {
            IValidator validator = new RegexValidator("digits", "Digits only", "Not digits", @"\d+", requirement);

            Assert.True(validator.Validate(accepted));
            Assert.False(validator.Validate(rejected));
            Assert.Equal(new[] { "digits", "Digits only", "Not digits" }, new[] { validator.ValidatorName, validator.ValidatorDescription, validator.FailureMessage });
        }

        [Fact]
        public void OptionValidatorAcceptsOnlyListedValues()
        {
            IValidator validator = new OptionValidator("colour", "A colour", "Unknown colour", new ArrayList { "red", "blue" });

            Assert.True(validator.Validate("blue"));
            Assert.False(validator.Validate("green"));
            Assert.Equal("Unknown colour", validator.FailureMessage);
        }
    }
}
