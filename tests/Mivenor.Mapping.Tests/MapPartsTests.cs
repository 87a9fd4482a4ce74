using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Relational.Binding;
using Mivenor.Relational.Mapping;
using Xunit;

namespace Mivenor.Mapping.Tests
{
    public class MapPartsTests
    {
        [Fact]
        public void AMapWrittenToXmlReadsBackTheSame()
        {
            var file = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Maps", "Order.map.xml"));
            var written = ((BindingMap)new BindingMap().ParseXElement(file)).GetXElementRepresentation();
            var rewritten = ((BindingMap)new BindingMap().ParseXElement(written)).GetXElementRepresentation();

            Assert.Equal(written.ToString(), rewritten.ToString());
            Assert.Equal(3, written.Elements("source").Elements("assignment").Count());
            Assert.Equal(new[] { "oneToMany", "manyToMany" }, new[] { written.Elements().ElementAt(2).Name.LocalName, written.Elements().ElementAt(3).Name.LocalName });
        }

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
