using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mivenor.Common
{
    /// <summary>
    /// Holds one number in the field that matches _activeType, and all other fields are kept zero.
    /// default(Number) has a null active type, and members that switch on its Name throw
    /// NullReferenceException for it.
    /// </summary>
    public struct Number : IConvertible, IComparable
    {
        private short _short;
        private int _integer;
        private long _long;
        private decimal _decimal;
        private float _single;
        private double _double;
        private Type _activeType;

        #region Additional Properties

        /// <summary>
        /// Gets or sets the active type.
        /// </summary>
        /// <value>The type of the active.</value>
        public Type ActiveType
        {
            // Setting this directly changes which field the other members read, without moving the
            // value between fields.
            get { return _activeType; }
            set { _activeType = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is decimal.
        /// </summary>
        /// <value><c>true</c> if this instance is decimal; otherwise, <c>false</c>.</value>
        public bool IsDecimal
        {
            get
            {
                string val = ToString(CultureInfo.InvariantCulture);

                // IsDecimal relies on every field other than the active one being zero. A leftover
                // integer field makes it return false whatever the active value is.
                if (_short + _integer + _long == 0)
                {
                    // The test runs on the invariant culture's output, whatever the current
                    // culture. For example, 2.5 prints as "2.5" and matches, and 0.05 matches
                    // through the leading-zeros branch. 3.0 prints as "3" and does not match, and
                    // 1E-07 matches through its negative exponent.
                    return Regex.IsMatch(val, 
                        @"\d+(?=[.]((0+[1-9]+)|([1-9]+)))|E-");
                }
                return false;
            }
        }
        #endregion

        #region Setters
        /// <summary>
        /// Sets _double.
        /// </summary>
        /// <value>The double.</value>
        public double @double
        {
            // Only the active type and this one field change, and the other fields keep their
            // values. Assign through these setters only on a Number whose other fields are already
            // zero, as the operators do with the zero they start from.
            set { setDouble(); _double = value; }
        }

        /// <summary>
        /// Sets _short.
        /// </summary>
        /// <value>The short.</value>
        public short @short
        {
            set { setShort(); _short = value; }
        }

        /// <summary>
        /// Sets _integer.
        /// </summary>
        /// <value>The integer.</value>
        public int integer
        {
            set { setInt(); _integer = value; }
        }

        /// <summary>
        /// Sets _long.
        /// </summary>
        /// <value>The long.</value>
        public long @long
        {
            set { setLong(); _long = value; }
        }

        /// <summary>
        /// Sets _decimal.
        /// </summary>
        /// <value>The decimal.</value>
        public decimal @decimal
        {
            set { setDecimal(); _decimal = value; }
        }

        /// <summary>
        /// Sets _single.
        /// </summary>
        /// <value>The single.</value>
        public float single
        {
            set { setFloat(); _single = value; }
        }
        #endregion

        #region Operators
        public static Number operator +(Number number1, Number number2)
        {
            // Starts from an int zero so that every field is zero before SetIntegerScale or
            // SetDecimalScale assigns one of them.
            Number number = 0;
            // If either operand has a fractional part, both go through double. For example, 2.5 +
            // 0.5 gives 3.0, which SetDecimalScale stores as a short 3. A fractional input can
            // therefore still yield an integer result.
            if (number1.IsDecimal || number2.IsDecimal)
            {
                double decimal1 = number1;
                double decimal2 = number2;
                double actual = decimal1 + decimal2;
                SetDecimalScale(ref number, actual);
            }
            else
            {
                // Both operands convert through ToInt64 on copies, so a whole-valued double such
                // as 4.0 becomes 4. The long arithmetic is unchecked unless the project enables
                // overflow checking, so a sum past long.MaxValue wraps around.
                long value1 = number1; 
                long value2 = number2; 
                long actual = value1 + value2;
                SetIntegerScale(ref number, actual);
            }

            return number;
        }

        public static Number operator -(Number number1, Number number2)
        {
            Number number = 0;
            if (number1.IsDecimal || number2.IsDecimal)
            {
                double decimal1 = number1;
                double decimal2 = number2;
                double actual = decimal1 - decimal2;
                SetDecimalScale(ref number, actual);
            }
            else
            {
                long value1 = number1;
                long value2 = number2;
                long actual = value1 - value2;
                SetIntegerScale(ref number, actual);
            }

            return number;
        }

        public static Number operator *(Number number1, Number number2)
        {
            Number number = 0;
            if (number1.IsDecimal || number2.IsDecimal)
            {
                double decimal1 = number1;
                double decimal2 = number2;
                double actual = decimal1 * decimal2;
                SetDecimalScale(ref number, actual);
            }
            else
            {
                long value1 = number1;
                long value2 = number2;
                long actual = value1 * value2;
                SetIntegerScale(ref number, actual);
            }

            return number;
        }

        public static Number operator /(Number number1, Number number2)
        {
            Number number = 0;
            if (number1.IsDecimal || number2.IsDecimal)
            {
                double decimal1 = number1;
                double decimal2 = number2;
                double actual = decimal1 / decimal2;
                SetDecimalScale(ref number, actual);
            }
            else
            {
                long value1 = number1;
                long value2 = number2;
                // Integer division truncates toward zero, so 7 / 2 gives 3. A zero divisor throws
                // DivideByZeroException.
                long actual = value1 / value2;
                SetIntegerScale(ref number, actual);
            }

            return number;
        }

        public static bool operator <(Number number1, Number number2)
        {
            return number1.CompareTo(number2) < 0;
        }

        public static bool operator >(Number number1, Number number2)
        {
            return number1.CompareTo(number2) > 0;
        }

        public static bool operator <=(Number number1, Number number2)
        {
            return number1.CompareTo(number2) <= 0;
        }

        public static bool operator >=(Number number1, Number number2)
        {
            return number1.CompareTo(number2) >= 0;
        }
        #endregion

        #region Interface implementations

        /// <summary>
        /// Returns the <see cref="T:System.TypeCode"></see> for this instance.
        /// </summary>
        /// <returns>
        /// The enumerated constant that is the <see cref="T:System.TypeCode"></see> of the class or value type that implements this interface.
        /// </returns>
        public TypeCode GetTypeCode()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A <see cref="T:System.Boolean"></see> equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public bool ToBoolean(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A Unicode character equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public char ToChar(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>An 8-bit signed integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A byte equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public byte ToByte(IFormatProvider provider)
        {
            
            throw new NotImplementedException();
            
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A 16-bit signed integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public short ToInt16(IFormatProvider provider)
        {
            ConvertTo<short>();
            // ConvertTo has just filled this field. If the value is outside short's range, ConvertTo
            // throws InvalidCastException before this line is reached.
            return _short;

        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A 16-bit unsigned integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public ushort ToUInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A 32-bit signed integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public int ToInt32(IFormatProvider provider)
        {
            ConvertTo<int>();
            return _integer;

        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A 32-bit unsigned integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public uint ToUInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A 64-bit signed integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public long ToInt64(IFormatProvider provider)
        {
            ConvertTo<long>();
            return _long;

        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A 64-bit unsigned integer equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public ulong ToUInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A single precision floating point number equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public float ToSingle(IFormatProvider provider)
        {
            ConvertTo<float>();
            return _single;

        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A double precision floating point number equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public double ToDouble(IFormatProvider provider)
        {
            ConvertTo<double>();
            return _double;

        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A decimal equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public decimal ToDecimal(IFormatProvider provider)
        {
            ConvertTo<decimal>();
            return _decimal;

        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A structure encapsulating a date and time equivalent to the value of the current value, if the value is parsable; otherwise, an exception is thrown.</returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the value of the current type.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the value.</returns>
        public string ToString(IFormatProvider provider)
        {
            // The provider affects only formatting. An unknown active type gives an empty string.
            switch (_activeType.Name)
            {
                case "Int16":
                    return _short.ToString(provider);
                case "Int32":
                    return _integer.ToString(provider);
                case "Int64":
                    return _long.ToString(provider);
                case "Single":
                    return _single.ToString(provider);
                case "Double":
                    return _double.ToString(provider);
                case "Decimal":
                    return _decimal.ToString(provider);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts the value of the current <see cref="T:System.IConvertible"></see> object to an object of the specified <see cref="T:System.Type"></see> that has an equivalent value, using the specified culture-specific formatting information.
        /// </summary>
        /// <param name="conversionType">The <see cref="T:System.Type"></see> to which the value of the <see cref="T:System.IConvertible"></see> object is converted.</param>
        /// <param name="provider">An <see cref="T:System.IFormatProvider"></see> interface implementation that supplies culture-specific formatting information.</param>
        /// <returns>
        /// An object whose type is conversionType and whose value is equivalent to the value of the current <see cref="T:System.IConvertible"></see> object.
        /// </returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
           throw new NotImplementedException();      
        }
        #endregion

        #region Implicit Value Operators
        public static implicit operator Number(short value)
        {
            return new Number(value);
        }
        public static implicit operator Number(int value)
        {
            return new Number(value);
        }
        public static implicit operator Number(long value)
        {
            return new Number(value);
        }
        public static implicit operator Number(float value)
        {
            return new Number(value);
        }
        public static implicit operator Number(double value)
        {
            return new Number(value);
        }
        public static implicit operator Number(decimal value)
        {
            return new Number(value);
        }
        public static implicit operator Number(string value)
        {
            return Parse(value);
        }

        public static implicit operator short(Number value)
        {
            // ToInt16 ignores its provider, so this NumberFormatInfo is never read.
            return value.ToInt16(new NumberFormatInfo());
        }
        public static implicit operator int(Number value)
        {
            return value.ToInt32(new NumberFormatInfo());
        }
        public static implicit operator long(Number value)
        {
            return value.ToInt64(new NumberFormatInfo());
        }
        public static implicit operator float(Number value)
        {
            return value.ToSingle(new NumberFormatInfo());
        }
        public static implicit operator double(Number value)
        {
            return value.ToDouble(new NumberFormatInfo());
        }
        public static implicit operator decimal(Number value)
        {
            return value.ToDecimal(new NumberFormatInfo());
        }
        #endregion

        #region Setters

        /// <summary>
        /// Sets the type of the active.
        /// </summary>
        private void setShort()
        {
            _activeType = typeof(short);
        }

        /// <summary>
        /// Sets the type of the active.
        /// </summary>
        private void setInt()
        {
            _activeType = typeof(int);
        }

        /// <summary>
        /// Sets the type of the active.
        /// </summary>
        private void setLong()
        {
            _activeType = typeof(long);
        }

        /// <summary>
        /// Sets the type of the active.
        /// </summary>
        private void setDecimal()
        {
            _activeType = typeof(decimal);
        }

        /// <summary>
        /// Sets the type of the active.
        /// </summary>
        private void setFloat()
        {
            _activeType = typeof(float);
        }

        /// <summary>
        /// Sets the type of the active.
        /// </summary>
        private void setDouble()
        {
            _activeType = typeof(double);
        }
        #endregion

        #region Conversion/operator Helpers

        /// <summary>
        /// Sets the <paramref name="value"/>'s scale; the returning number's type will 
        /// be one of the following; 
        /// <see cref="T:System.Int16"/>, <see cref="T:System.Int32"/>, or <see cref="T:System.Int64"/>. 
        /// Caching for instance use, we dont know what the 
        /// result will be. I have included a way to handle the var types using 
        /// the other <see cref="operator-" />, <see cref="operator-" />, <see cref="operator*" />, and <see cref="operator/" />.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="number">The number.</param>
        private static void SetIntegerScale(ref Number number, long value)
        {
            // The upper bounds are exclusive, so 32767 is stored as an int and 2147483647 as a
            // long. The lower bounds are inclusive.
            if (value >= short.MinValue && value < short.MaxValue)
            {
                number.@short = (short)value;
            }
            else if (value >= int.MinValue && value < int.MaxValue)
            {
                number.integer = (int)value;
            }
            else
            {
                // This goes through the implicit long conversion, which builds a fresh Number with
                // every other field zero.
                number = value;
            }
        }

        /// <summary>
        /// Sets the <paramref name="value"/>'s scale; the returning number's type will 
        /// be one of the following; 
        /// <see cref="T:System.Single"/>, <see cref="T:System.Decimal"/> or <see cref="T:System.Double"/>. 
        /// Caching for instance use, we dont know what the 
        /// result will be. I have included a way to handle the var types using 
        /// the other <see cref="operator-" />, <see cref="operator-" />, <see cref="operator*" />, and <see cref="operator/" />.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="number">The number.</param>
        private static void SetDecimalScale(ref Number number, double value)
        {
            // Only a value with a fractional part, or one a long cannot hold, stays floating
            // point. Whole results such as 3.0 go to the integer path through a cast to long.
            if (((Number)value).IsDecimal || value != (long)value)
            {
                // The branches run from the narrowest range to the widest. decimal.MaxValue is
                // about 7.9e28, well below float.MaxValue at about 3.4e38.
                if (Math.Abs(value) < Convert.ToDouble(decimal.MaxValue))
                {
                    number.@decimal = (decimal)value;
                }
                else if (Math.Abs(value) < float.MaxValue)
                {
                    number.single = (float)value;
                }
                else
                {
                    number = value;
                }
            }
            else SetIntegerScale(ref number, (long)value);
           
        }

        /// <summary>
        /// Creates the invalid exception.
        /// </summary>
        /// <param name="convertTo">The convert to.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private InvalidCastException CreateInvalidException(Type convertTo, Number value)
        {
            // The exception is built before the source field is zeroed. The message therefore
            // shows the original value, and a refused conversion leaves the instance unchanged.
            string message = string.Format("Casting {0} to {1} will cause precision loss!", 
                value.ToString(), convertTo.Name);

            return new InvalidCastException(message);
        }

        /// <summary>
        /// Converts the value to the given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private void ConvertTo<T>()
        {
            // Converting moves the value into the target field, zeroes the source field and
            // switches _activeType, so the instance itself changes type. The implicit operators
            // receive a copy, which leaves the caller's variable as it was. Calling ToInt32 and
            // the like directly on a variable changes that variable.
            Type newType = typeof(T);
            if (!newType.Equals(_activeType))
            {
                // Do not need to do anything for converting the same types.
                switch(_activeType.Name)
                {
                    case "Int16":
                        ConvertInt16(newType);
                        break;
                    case "Int32":
                        ConvertInt32(newType);
                        break;
                    case "Int64":
                        ConvertInt64(newType);
                        break;
                    case "Single":
                        ConvertSingle(newType);
                        break;
                    case "Double":
                        ConvertDouble(newType);
                        break;
                    case "Decimal":
                        ConvertDecimal(newType);
                        _activeType = newType;
                        return;
                    // An unknown active type, such as object from Number(object), leaves
                    // everything unchanged, so the caller reads a zero target field.
                    default:
                        return;
                }
                _activeType = newType;
            }
        }
        
        /// <summary>
        /// Converts the int16.
        /// </summary>
        /// <param name="newType">The new type.</param>
        private void ConvertInt16(Type newType)
        {
            switch (newType.Name)
            {
                case "Int32":
                    _integer = _short;
                    break;
                case "Int64":
                    _long = _short;
                    break;
                case "Single":
                    _single = _short;
                    break;
                case "Double":
                    _double = _short;
                    break;
                case "Decimal":
                    _decimal = _short;
                    break;
                default:
                    break;
            }
            // Zeroing the source keeps the rule that only the active field holds a value. ConvertTo
            // sets the new active type after this returns.
            _short = 0;
        }

        /// <summary>
        /// Converts the int32.
        /// </summary>
        /// <param name="newType">The new type.</param>
        private void ConvertInt32(Type newType)
        {
            switch (newType.Name)
            {
                case "Int16":
                    if (short.MaxValue < _integer || _integer < short.MinValue)
                        throw CreateInvalidException(newType, this);
                    _short = (short)_integer;
                    break;
                case "Int64":
                    _long = _integer;
                    break;
                case "Single":
                    _single = _integer;
                    break;
                case "Double":
                    _double = _integer;
                    break;
                case "Decimal":
                    _decimal = _integer;
                    break;
                default:
                    break;
            }
            _integer = 0;
        }

        /// <summary>
        /// Converts the int64.
        /// </summary>
        /// <param name="newType">The new type.</param>
        private void ConvertInt64(Type newType)
        {
            switch (newType.Name)
            {
                case "Int16":
                    if (short.MaxValue < _long || _long < short.MinValue)
                        throw CreateInvalidException(newType, this);
                    _short = (short)_long;
                    break;
                case "Int32":
                    if (int.MaxValue < _long || _long < int.MinValue)
                        throw CreateInvalidException(newType, this);
                   _integer = (int)_long;
                    break;
                case "Single":
                    _single = _long;
                    break;
                case "Double":
                    _double = _long;
                    break;
                case "Decimal":
                    _decimal = _long;
                    break;
                default:
                    break;
            }
            _long = 0;
        }

        /// <summary>
        /// Converts the single.
        /// </summary>
        /// <param name="newType">The new type.</param>
        private void ConvertSingle(Type newType)
        {
            switch (newType.Name)
            {
                case "Int16":
                    // The cast drops any fractional part without an exception, so 2.7 becomes 2.
                    if (short.MaxValue < _single || _single < short.MinValue)
                        throw CreateInvalidException(newType, this);
                    _short = (short)_single;
                    break;
                case "Int32":
                    if (int.MaxValue < _single || _single < int.MinValue)
                        throw CreateInvalidException(newType, this);
                    _integer = (int)_single;
                    break;
                case "Int64":
                    if (long.MaxValue < _single || _single < long.MinValue)
                        throw CreateInvalidException(newType, this);
                    _long = (long)_single;
                    break;
                case "Double":
                    _double = _single;
                    break;
                case "Decimal":
                    if ((float)decimal.MaxValue < _single)
                        throw CreateInvalidException(newType, this);
                    _decimal = (decimal)_single;
                    break;
                default:
                    break;
            }
            _single = 0;
        }

        /// <summary>
        /// Converts the double.
        /// </summary>
        /// <param name="newType">The new type.</param>
        private void ConvertDouble(Type newType)
        {
            switch (newType.Name)
            {
                case "Int16":
                    if (short.MaxValue < _double || _double < short.MinValue)
                        throw CreateInvalidException(newType, this);
                    _short = (short)_double;
                    break;
                case "Int32":
                    if (int.MaxValue < _double || _double < int.MinValue)
                        throw CreateInvalidException(newType, this);
                    _integer = (int)_double;
                    break;
                case "Int64":
                    if (long.MaxValue < _double || _double < long.MinValue)
                        throw CreateInvalidException(newType, this);
                    _long = (long)_double;
                    break;
                case "Single":
                    if (float.MaxValue < _double || _double < float.MinValue)
                        throw CreateInvalidException(newType, this);
                    _single = (float)_double;
                    break;
                case "Decimal":
                    if ((double)decimal.MaxValue < _double)
                        throw CreateInvalidException(newType, this);
                    _decimal = (decimal)_double;
                    break;
                default:
                    break;
            }
            _double = 0;
        }

        /// <summary>
        /// Converts the decimal.
        /// </summary>
        /// <param name="newType">The new type.</param>
        private void ConvertDecimal(Type newType)
        {
            switch (newType.Name)
            {
                case "Int16":
                    if ((decimal)short.MaxValue < _decimal)
                        throw CreateInvalidException(newType, this);
                    _short = (short)_decimal;
                    break;
                case "Int32":
                    if ((decimal)int.MaxValue < _decimal)
                        throw CreateInvalidException(newType, this);
                    _integer = (int)_decimal;
                    break;
                case "Int64":
                    if ((decimal)long.MaxValue < _decimal)
                        throw CreateInvalidException(newType, this);
                    _long = (long)_decimal;
                    break;
                case "Single":
                    _single = (float)_decimal;
                    break;
                case "Double":
                    _double = (double)_decimal;
                    break;
                default:
                    break;
            }
            _decimal = 0;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(double value)
        {
            _short = 0;
            _integer = 0;
            _long = 0;
            _single = 0;
            _decimal = 0;
            _double = value;
            _activeType = typeof(double);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(float value)
        {
            _short = 0;
            _integer = 0;
            _long = 0;
            _double = 0;
            _decimal = 0;
            _single = value;
            _activeType = typeof(float);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(decimal value)
        {
            _short = 0;
            _integer = 0;
            _long = 0;
            _single = 0;
            _double = 0;
            _decimal = value;
            _activeType = typeof(decimal);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(long value)
        {
            _short = 0;
            _integer = 0;
            _single = 0;
            _double = 0;
            _decimal = 0;
            _long = value;
            _activeType = typeof(long);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(int value)
        {
            _short = 0;
            _long = 0;
            _single = 0;
            _double = 0;
            _decimal = 0;
            _integer = value;
            _activeType = typeof(int);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(short value)
        {
            _integer = 0;
            _long = 0;
            _single = 0;
            _double = 0;
            _decimal = 0;
            _short = value;
            _activeType = typeof(short);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Number"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public Number(object value)
        {
            // A boxed Number is unboxed and copied as it is.
            if (value.GetType().Equals(typeof(Number)))
            {
                this = (Number)value;
                return;
            }

            // A struct constructor must assign every field before it returns. These assignments
            // cover the default branch, which leaves the value zero with active type object.
            _integer = 0;
            _long = 0;
            _single = 0;
            _double = 0;
            _decimal = 0;
            _short = 0;
            _activeType = typeof(object);

            switch (value.GetType().Name)
            {
                // Unboxing needs the exact runtime type, and the match on the type name guarantees
                // it here.
                case "Int16":
                    this = new Number((short)value);
                    _activeType = typeof(short);
                    break;
                case "Int32":
                    this = new Number((int)value);
                    _activeType = typeof(int);
                    break;
                case "Int64":
                    this = new Number((long)value);
                    _activeType = typeof(long);
                    break;
                case "Single":
                    this = new Number((float)value);
                    _activeType = typeof(float);
                    break;
                case "Double":
                    this = new Number((double)value);
                    _activeType = typeof(double);
                    break;
                case "Decimal":
                    this = new Number((decimal)value);
                    _activeType = typeof(decimal);
                    break;
                case "String":
                    this = Parse(value.ToString());
                break;
                default:
                    break;
            }
        }
        #endregion

        #region Addtional Methods

        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override string ToString()
        {
            // Formats with the current culture.
            switch (_activeType.Name)
            {
                case "Int16":
                    return _short.ToString();
                case "Int32":
                    return _integer.ToString();
                case "Int64":
                    return _long.ToString();
                case "Single":
                    return _single.ToString();
                case "Double":
                    return _double.ToString();
                case "Decimal":
                    return _decimal.ToString();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Parses the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static Number Parse(string value)
        {
            Number number = default(Number);
            // Types are tried from narrowest to widest, using the current culture. So "100"
            // becomes a short, "40000" an int and "2.5" a float rather than a double. A failed
            // TryParse writes zero to its out field, which keeps the unused fields zero.
            number.ActiveType = short.TryParse(value, out number._short) ? typeof(short) : null;
            if (number.ActiveType == null)
            {
                number.ActiveType = int.TryParse(value, out number._integer) ? typeof(int) : null; 
            }
            if (number.ActiveType == null)
            {
                number.ActiveType = long.TryParse(value, out number._long) ? typeof(long) : null;
            }
            if (number.ActiveType == null)
            {
                number.ActiveType = float.TryParse(value, out number._single) ? typeof(float) : null; 
            }
            if (number.ActiveType == null)
            {
                number.ActiveType = double.TryParse(value, out number._double) ? typeof(double) : null; 
            }
            // When nothing parses, including a null string, ActiveType stays null. ToString,
            // conversions and GetHashCode on that value then throw NullReferenceException, because
            // they switch on _activeType.Name.
            if (number.ActiveType == null)
            {
                number.ActiveType = decimal.TryParse(value, out number._decimal) ? typeof(decimal) : null; 
            }

            return number;
        }
        #endregion

        #region Interface Implementations for IComparable

        /// <summary>
        /// Compares 2 objects, and if they are <see cref="Number"/> objects, it uses the 
        /// <see cref="System.Collections.Generic.Comparer"/> for the correct type to determine the output.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null argument throws NullReferenceException inside the Number(object) constructor,
            // which calls GetType on it.
            Number number = new Number(obj);
            // Both sides are converted to the wider of their two active types (by range, narrowest
            // first below), so that neither conversion throws or drops a fraction.
            string widths = "Int16 Int32 Int64 Decimal Single Double";
            int rank = widths.IndexOf(number.ActiveType.Name);
            switch (rank >= 0 && widths.IndexOf(_activeType.Name) > rank ? _activeType.Name : number.ActiveType.Name)
            {
                case "Int16":
                    return System.Collections.Generic.Comparer<short>.Default.Compare((short)this, (short)number);
                case "Int32":
                    return System.Collections.Generic.Comparer<int>.Default.Compare((int)this, (int)number);
                case "Int64":
                    return System.Collections.Generic.Comparer<long>.Default.Compare((long)this, (long)number);
                case "Single":
                    return System.Collections.Generic.Comparer<float>.Default.Compare((float)this, (float)number);
                case "Double":
                    return System.Collections.Generic.Comparer<double>.Default.Compare((double)this, (double)number);
                case "Decimal":
                    return System.Collections.Generic.Comparer<decimal>.Default.Compare((decimal)this, (decimal)number);
                // An argument of an unrecognised type, whose active type is object, compares as
                // equal to anything.
                default:
                    return 0;
            }
        }
        #endregion

        #region Overloads
        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="number">The obj.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object number)
        {
            // Equality goes through CompareTo, so it holds across types. A short 5 equals a double
            // 5.0, because the short is converted to double before comparing. Boxed primitives are
            // accepted as the argument as well.
            return number != null && 0 == this.CompareTo(number);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Every type hashes its value as a float, so that numbers Equals finds equal across
            // types, such as a short 5 and a double 5.0, hash alike.
            switch (_activeType.Name)
            {
                case "Int16":
                    return ((float)_short).GetHashCode();
                case "Int32":
                    return ((float)_integer).GetHashCode();
                case "Int64":
                    return ((float)_long).GetHashCode();
                case "Single":
                    return _single.GetHashCode();
                case "Double":
                    return ((float)_double).GetHashCode();
                case "Decimal":
                    return ((float)_decimal).GetHashCode();
                default:
                    return base.GetHashCode();
            }
        }
        #endregion
    }
}
