/*
 * Exception types thrown by the expression code, each building a fixed message with string.Format
 * from its constructor arguments. Where an expression object is passed, only its runtime type name
 * goes into the text, and a null expression prints as an empty name through the null-conditional
 * call.
 */
using System;
using System.Numerics;

namespace ExprParser
{
    public class ConflictingExprTypesException : Exception
    {
        /// <summary>
        /// The second type may be null, as the conversion and power nodes pass when only the
        /// expected type is known; string.Format then prints it as empty.
        /// </summary>
        public ConflictingExprTypesException(Type t1, Type t2)
            : base(string.Format("Conflicting expression types: {0} and {1}", t1, t2)) { }
    }

    public class CannotMltALotStringsException : Exception
    {
        public CannotMltALotStringsException(object expr, object strs)
            : base(string.Format("Cannot multiply more than one string in {0}", expr?.GetType().Name)) { }
    }

    public class CannotConvertToIntException : Exception
    {
        public CannotConvertToIntException(object expr, double val)
            : base(string.Format("Cannot convert {1} to an integer in {0}", expr?.GetType().Name, val)) { }
    }

    public class CanNotMltNegStringException : Exception
    {
        /// <summary>
        /// times is a BigInteger, so the count prints in full however large it is.
        /// </summary>
        public CanNotMltNegStringException(object expr, BigInteger times)
            : base(string.Format("Cannot multiply a string {1} times in {0}", expr?.GetType().Name, times)) { }
    }

    public class TooBigStringException : Exception
    {
        public TooBigStringException(object expr, BigInteger len)
            : base(string.Format("A string of length {1} is too big in {0}", expr?.GetType().Name, len)) { }
    }

    public class CannotDivStringExprException : Exception
    {
        public CannotDivStringExprException(object expr)
            : base(string.Format("Cannot divide by a string in {0}", expr?.GetType().Name)) { }
    }

    public class CannotSubStringExprException : Exception
    {
        public CannotSubStringExprException(object expr, object sub)
            : base(string.Format("Cannot subtract a string in {0}", expr?.GetType().Name)) { }
    }

    public class ExpectedNumValueException : Exception
    {
        public ExpectedNumValueException(object val)
            : base(string.Format("Expected a number, got \"{0}\"", val)) { }
    }

    public class SaveNotImplementedException : Exception
    {
        public SaveNotImplementedException(object expr)
            : base(string.Format("Save is not implemented for {0}", expr?.GetType().Name)) { }
    }

    public class InvalidExprTException : Exception
    {
        /// <summary>
        /// mode and n are the two tag bytes that Save writes ahead of each node; LoadFunc passes 5
        /// together with the kind byte it could not match.
        /// </summary>
        public InvalidExprTException(byte mode, byte n)
            : base(string.Format("Invalid expression type {0}, {1}", mode, n)) { }
    }

    public class ValueCannotBeStr : Exception
    {
        /// <summary>
        /// Takes no arguments, so the message names neither the variable nor the value.
        /// </summary>
        public ValueCannotBeStr()
            : base("A variable checked as a number was given a string") { }
    }

    public class ValueCannotBeNum : Exception
    {
        public ValueCannotBeNum()
            : base("A variable checked as a string was given a number") { }
    }
}
