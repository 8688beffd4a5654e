/*
 * Wraps one PDouble as a currency amount and gives it arithmetic, comparison, equality and
 * conversions, so amounts mix freely with ints, longs, floats and PDouble values. Every operator
 * unwraps both sides, applies the PDouble operator and wraps the result in a new struct, so an
 * instance is never changed in place. Text that fails to parse becomes zero, normally with a
 * logged warning.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using TorroLor;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model
{
	/// <summary>
	/// Represents an amount of currency
	/// </summary>
	public struct CurrencyAmount
	{
		public static readonly CurrencyAmount zero = new CurrencyAmount(0);
		public static readonly CurrencyAmount one = new CurrencyAmount(1);
		/// <summary>
		/// Holds double.MaxValue, the largest finite double, cast explicitly to PDouble.
		/// </summary>
		public static readonly CurrencyAmount max = new CurrencyAmount((PDouble)double.MaxValue);
		
		/// <summary>
		/// Represent value of currency
		/// </summary>
		public readonly PDouble value;

		/// <summary>
		/// Construct Currency with PDouble value
		/// </summary>
		/// <param name="value"></param>
		public CurrencyAmount(PDouble value)
		{
			this.value = value;
		}

		/// <summary>
		/// Construct Currency with string value
		/// </summary>
		/// <param name="value"></param>
		public CurrencyAmount(string value, bool ignoreNullOrEmptyString = false)
		{
			// A failed parse leaves the amount at zero. The warning is skipped only when
			// ignoreNullOrEmptyString is set and the text is null or empty, so "abc" still logs
			// even with the flag.
			PDouble pDouble;
			bool isParse = PDouble.TryParse(value, out pDouble);
			if (!isParse)
			{
				// Assigned before either return because a struct constructor must set every field;
				// zero turns back into its PDouble through the implicit conversion further down.
				this.value = zero;
				if(ignoreNullOrEmptyString && string.IsNullOrEmpty(value))
				{
					return;
				}
				Debug.LogWarningFormat("Currency Amount not parsed: {0}", value);
				return;
			}
			else
			{
				this.value = pDouble;
			}
		}

		public static CurrencyAmount operator+(CurrencyAmount c)
		{
			return c;
		}

		public static CurrencyAmount operator-(CurrencyAmount c)
		{
			return new CurrencyAmount(-c.value);
		}

		/// <summary>
		/// C# stores the returned value back into the variable, so x++ on an amount of 4 leaves x
		/// at 5 by adding the one constant.
		/// </summary>
		public static CurrencyAmount operator++(CurrencyAmount c)
		{
			return c + one;
		}

		public static CurrencyAmount operator--(CurrencyAmount c)
		{
			return c - one;
		}
		
		public static CurrencyAmount operator+(CurrencyAmount c1, CurrencyAmount c2)
		{
			return new CurrencyAmount(c1.value + c2.value);
		}

		public static CurrencyAmount operator-(CurrencyAmount c1, CurrencyAmount c2)
		{
			return new CurrencyAmount(c1.value - c2.value);
		}

		public static CurrencyAmount operator*(CurrencyAmount c1, CurrencyAmount c2)
		{
			return new CurrencyAmount(c1.value * c2.value);
		}

		public static CurrencyAmount operator/(CurrencyAmount c1, CurrencyAmount c2)
		{
			return new CurrencyAmount(c1.value / c2.value);
		}

		public static bool operator==(CurrencyAmount c1, CurrencyAmount c2)
		{
			return c1.value == c2.value;
		}

		public static bool operator!=(CurrencyAmount c1, CurrencyAmount c2)
		{
			return c1.value != c2.value;
		}
		
		public static bool operator<(CurrencyAmount c1, CurrencyAmount c2)
		{
			return c1.value < c2.value;
		}
		
		public static bool operator>(CurrencyAmount c1, CurrencyAmount c2)
		{
			return c1.value > c2.value;
		}
		
		public static bool operator<=(CurrencyAmount c1, CurrencyAmount c2)
		{
			return c1.value <= c2.value;
		}
		
		public static bool operator>=(CurrencyAmount c1, CurrencyAmount c2)
		{
			return c1.value >= c2.value;
		}

		/// <summary>
		/// Plain numbers convert implicitly by wrapping them as a PDouble, whereas a ResourceAmount
		/// needs an explicit cast.
		/// </summary>
		public static implicit operator CurrencyAmount(int amount)
		{
			return new CurrencyAmount(amount);
		}

		public static implicit operator CurrencyAmount(long amount)
		{
			return new CurrencyAmount(amount);
		}

		public static implicit operator CurrencyAmount(float amount)
		{
			return new CurrencyAmount(amount);
		}

		public static explicit operator CurrencyAmount(ResourceAmount amount)
		{
			return new CurrencyAmount(amount.value);
		}

		public static implicit operator PDouble(CurrencyAmount amount)
		{
			return amount.value;
		}

		public static implicit operator CurrencyAmount(PDouble amount)
		{
			return new CurrencyAmount(amount);
		}

		/// <summary>
		/// Only a boxed CurrencyAmount can compare equal; any other type, a bare PDouble included,
		/// gives false.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o is CurrencyAmount)
				return Equals((CurrencyAmount)o);
			return false;
		}
		
		public bool Equals(CurrencyAmount o)
		{
			return value.Equals(o.value);
		}
		
		public override int GetHashCode()
		{
			// ReSharper disable once NonReadonlyMemberInGetHashCode
			return value.GetHashCode();
		}

		/// <summary>
		/// Rounds through the underlying double: 2.3 gives 3 here and 2 in Floor, while -2.3 gives
		/// -2 and -3.
		/// </summary>
		public CurrencyAmount Ceil()
		{
			return new CurrencyAmount(Math.Ceiling(value.Value));
		}
		
		public CurrencyAmount Floor()
		{
			return new CurrencyAmount(Math.Floor(value.Value));
		}

		/// <summary>
		/// Gives -1, 0 or 1 via Math.Sign on the double, which throws on NaN.
		/// </summary>
		public int Sign()
		{
			return Math.Sign(value.Value);
		}
		
		public override string ToString()
		{
			return value.ToString();
		}
	}
}
