using System.Text.RegularExpressions;

namespace Mivenor.Relational.Binding
{
    /// <summary>
    /// Provides the ability to validate input from a user against a regular expression pattern.
    /// </summary>
    public class RegexValidator : Validator, IValidator
    {
        #region Properties

        /// <summary>
        /// Gets the regex pattern.
        /// </summary>
        /// <value>The regex pattern.</value>
        public string RegexPattern
        {
            get { return _regexPattern; }
        }

        /// <summary>
        /// Gets the requirement.
        /// </summary>
        /// <value>The requirement.</value>
        public RegexRequirement Requirement
        {
            get { return _requirement; }
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override bool Validate(object value)
        {
            // A null value throws here rather than returning false.
            string strValue = value.ToString();
            // A new Regex is built on every call; an empty pattern matches once at each position,
            // so SingleMatch fails on any non-empty text.
            Regex regex = new Regex(_regexPattern);
            MatchCollection matches = regex.Matches(strValue);
            switch (_requirement)
            {
                case RegexRequirement.AnyMatch:
                    if (matches.Count > 0) return true;
                    break;
                case RegexRequirement.SingleMatch:
                    // SingleMatch counts matches anywhere in the text, so a match that covers only
                    // part of it still passes.
                    if (matches.Count == 1) return true;
                    break;
                case RegexRequirement.ExactMatch:
                    // ExactMatch needs one match that spans the whole text, e.g. pattern \d+
                    // passes "42" but fails "42a" and "4 2".
                    if (matches.Count == 1 && matches[0].Value == strValue) return true;
                    break;
            }

            // An unrecognised requirement value falls through to false.
            return false;
        }

        #endregion

        /// <summary>
        /// Defines the regex pattern.
        /// </summary>
        private string _regexPattern = "";

        /// <summary>
        /// Defines the requirement.
        /// </summary>
        private RegexRequirement _requirement = RegexRequirement.ExactMatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidator"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="failure">The failure.</param>
        /// <param name="pattern">The pattern.</param>
        /// <param name="requirement">The requirement.</param>
        public RegexValidator(string name, string description, string failure, string pattern, RegexRequirement requirement) : base(name, description, failure)
        {
            _regexPattern = pattern;
            _requirement = requirement;
        }
    }
}
