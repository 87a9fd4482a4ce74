/*
 * Exercises three conversion features, each fact building its own inputs so the facts share no
 * state. TypeCaster turns DBNull, text, numbers and object sequences into a requested type. The
 * stateful list and collection types record which items were added and removed. A
 * LinqToXmlSerializable subclass is round-tripped through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Mivenor.Relational.Provider;
using Mivenor.Xml;
using Xunit;

namespace Mivenor.Common.Tests
{
    /// <summary>
    /// Members None, Red and Green have underlying values 0, 1 and 2, so the facts can check
    /// conversion from both names and integers. None is the default value, which is what DBNull is
    /// expected to map to.
    /// </summary>
    public enum Colour { None, Red, Green }

    public class ConversionTests
    {
        [Fact]
        public void TypeCasterConvertsDbNullTextNumbersAndLists()
        {
            // DBNull is expected to give default(T): zero for int, null for reference and nullable
            // types, and the first enum member for Colour.
            Assert.Equal(0, TypeCaster.ConvertValue<int>(DBNull.Value));
            Assert.Null(TypeCaster.ConvertValue<string>(DBNull.Value));
            Assert.Null(TypeCaster.ConvertValue<int?>(DBNull.Value));
            Assert.Equal(Colour.None, TypeCaster.ConvertValue<Colour>(DBNull.Value));
            var id = Guid.NewGuid();
            Assert.Equal(id, TypeCaster.ConvertValue<Guid>(id.ToString()));
            Assert.Equal(new DateTime(2008, 3, 1), TypeCaster.ConvertValue<DateTime>("2008-03-01"));
            Assert.Equal(Colour.Green, TypeCaster.ConvertValue<Colour>("Green"));
            // Integers of either width, int here and long below, are expected to map to the enum
            // member with that underlying value: 1 gives Red and 2 gives Green.
            Assert.Equal(Colour.Red, TypeCaster.ConvertValue<Colour>(1));
            Assert.Equal(Colour.Green, TypeCaster.ConvertValue<Colour>(2L));
            Assert.Equal(12L, TypeCaster.ConvertValue<long>(12));

            // The non-generic overload takes the target Type and is expected to match the generic
            // one, returning its result boxed.
            Assert.Equal(0, TypeCaster.ConvertValue(DBNull.Value, typeof(int)));
            Assert.Equal(Colour.Red, TypeCaster.ConvertValue("Red", typeof(Colour)));
            Assert.Equal(3.0, TypeCaster.ConvertValue(3, typeof(double)));

            // The Select wraps the list in a lazy sequence that is not itself a list. This checks
            // that such a sequence is copied into a new StatefulList when IList<string> is
            // requested.
            var strings = TypeCaster.ConvertValue(new List<object> { "x", "y" }.Select(o => o), typeof(IList<string>));
            Assert.IsType<StatefulList<string>>(strings);
            Assert.Equal(new[] { "x", "y" }, (IList<string>) strings);
            // An ICollection target yields StatefulCollection instead, so the interface requested
            // picks the concrete type.
            var numbers = TypeCaster.ConvertValue(new List<object> { 1, 2 }, typeof(ICollection<int>));
            Assert.IsType<StatefulCollection<int>>(numbers);
            Assert.Equal(new[] { 1, 2 }, (ICollection<int>) numbers);
            var list = new StatefulList<int> { 4 };
            // A value that already implements the target interface is expected back as the same
            // instance, not as a copy.
            Assert.Same(list, TypeCaster.ConvertValue<IList<int>>(list));
            Assert.Equal(new[] { "north", "south" }, TypeCaster.ConvertValue<IList<string>>(new List<object> { "north", "south" }));
        }

        [Fact]
        public void StatefulListsReportAddedAndRemovedItemsAndReset()
        {
            // Both types run the same script, so they must agree on how changes are tracked.
            foreach (var items in new ICollection<string>[] { new StatefulList<string>(new[] { "a", "b" }), new StatefulCollection<string>(new[] { "a", "b" }) })
            {
                items.Add("c");
                items.Remove("a");
                // Removing an item that is not present records nothing in the removed list.
                items.Remove("zz");
                var changes = (IRelationshipChanges) items;
                Assert.Equal(new object[] { "c" }, changes.GetAddedRelatives());
                Assert.Equal(new object[] { "a" }, changes.GetRemovedRelatives());
                Assert.Equal(new[] { "b", "c" }, items);

                // Clear is expected to move the cleared b and c after the earlier removed a,
                // giving a, b, c. Because c was added and is now gone, it drops out of the added
                // list.
                items.Clear();
                Assert.Empty(changes.GetAddedRelatives());
                Assert.Equal(new object[] { "a", "b", "c" }, changes.GetRemovedRelatives());

                // ResetState empties both change lists.
                changes.ResetState();
                Assert.Empty(changes.GetAddedRelatives());
                Assert.Empty(changes.GetRemovedRelatives());
            }
        }

        [Fact]
        public void StatefulListConvertsToAListOfItsItems()
        {
            // This assignment needs StatefulList<int> to be assignable to List<int>, and the
            // result must keep the items in their order.
            List<int> list = new StatefulList<int>(new[] { 1, 2 });
            Assert.Equal(new[] { 1, 2 }, list);
        }

        /// <summary>
        /// A minimal LinqToXmlSerializable that writes Text as the 'text' attribute of a 'note'
        /// element and reads the same attribute back. ParseXElement returns itself, so the parse
        /// result is the filled instance.
        /// </summary>
        public class Note : LinqToXmlSerializable
        {
            public string Text { get; set; }

            public override XElement GetXElementRepresentation()
            {
                return new XElement("note", new XAttribute("text", Text));
            }

            public override object ParseXElement(XElement element)
            {
                Text = element.GetAttributeValue("text");
                return this;
            }
        }

        [Fact]
        public void LinqToXmlSerializableReadsBackWhatItWrote()
        {
            // The round trip passes through XmlSerializer, so Note's two overrides are expected to
            // be reached through it for each item.
            var serializer = new XmlSerializer(typeof(List<Note>));
            var writer = new StringWriter();
            // The first text holds '<' and '&', which must be escaped on writing and restored on
            // reading for the final equality to hold.
            serializer.Serialize(writer, new List<Note> { new Note { Text = "x<y & z" }, new Note { Text = "b" } });

            var read = (List<Note>) serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new[] { "x<y & z", "b" }, read.Select(n => n.Text));
        }
    }
}
