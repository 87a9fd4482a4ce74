/*
 * Provides the base for validators: the subclass constructor fixes a name, a description and a
 * failure message, and each subclass implements Validate to decide whether a value passes.
 */
namespace Mivenor.Relational.Binding
{
    /// <summary>
    /// Holds a validator's name, description and failure message; subclasses decide what passes.
    /// </summary>
    public abstract class Validator : IValidator
    {
        private readonly string _name;
        private readonly string _description;
        private readonly string _failure;

        protected Validator(string name, string description, string failure)
        {
            _name = name;
            _description = description;
            _failure = failure;
        }

        public string ValidatorName
        {
            get { return _name; }
        }

        public string ValidatorDescription
        {
            get { return _description; }
        }

        public string FailureMessage
        {
            get { return _failure; }
        }

        /// <summary>
        /// The base keeps no state that depends on the value; the pass or fail rule lives entirely
        /// in the subclass.
        /// </summary>
        public abstract bool Validate(object value);
    }
}
