/*
 * Accepts a value only when it appears in the list of valid values given to the constructor.
 */
using System;
using System.Collections;

namespace Mivenor.Relational.Binding{
	public class OptionValidator: Validator,IValidator{
		public OptionValidator(string name, string description, string failure, ArrayList validValues):base(name,description,failure){this._validValues = validValues;}
		private ArrayList _validValues = new ArrayList();
		public ArrayList ValidValues{
			get{return this._validValues;}
		}
		public override bool Validate(Object value)	{
			// Contains compares with Equals, so a boxed 3 matches a stored 3 but not 3L.
			if (this._validValues.Contains(value)) return true;
			else return false;
		}
	}
}
