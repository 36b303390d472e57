// Replacement for Boo's runtime (Boo.Lang.Runtime.RuntimeServices), used by the decompiled Boo/UnityScript code.
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		static bool IsNumber(object o) => o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong || o is float || o is double || o is decimal;
		public static bool EqualityOperator(object lhs, object rhs) {
			if (ReferenceEquals(lhs, rhs)) return true;
			if (lhs == null) return rhs.Equals(lhs);
			if (rhs == null) return lhs.Equals(rhs);
			if (IsNumber(lhs) && IsNumber(rhs)) return lhs is decimal || rhs is decimal ? Convert.ToDecimal(lhs) == Convert.ToDecimal(rhs) : Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
			return lhs.Equals(rhs);
		}
		public static object op_Addition(object lhs, object rhs) {
			if (lhs is string || rhs is string) return string.Concat(lhs, rhs);
			if (!IsNumber(lhs) || !IsNumber(rhs)) throw new InvalidOperationException("Operator + cannot be applied to " + lhs?.GetType() + " and " + rhs?.GetType());
			if (lhs is double || rhs is double) return Convert.ToDouble(lhs) + Convert.ToDouble(rhs);
			if (lhs is float || rhs is float) return Convert.ToSingle(lhs) + Convert.ToSingle(rhs);
			if (lhs is decimal || rhs is decimal) return Convert.ToDecimal(lhs) + Convert.ToDecimal(rhs);
			if (lhs is long || rhs is long || lhs is ulong || rhs is ulong || lhs is uint || rhs is uint) return Convert.ToInt64(lhs) + Convert.ToInt64(rhs);
			return Convert.ToInt32(lhs) + Convert.ToInt32(rhs);
		}
	}
}
