/*
 * Declares a validator with a name, a description and a failure message, whose Validate returns a
 * Boolean for a value.
 */
using System;
using System.Data.SqlTypes;

namespace Mivenor.Relational.Binding
{
    public interface IValidator
    {
        string ValidatorName { get; }
        string ValidatorDescription { get; }
        string FailureMessage { get; }
        Boolean Validate(Object value);
    }
}
