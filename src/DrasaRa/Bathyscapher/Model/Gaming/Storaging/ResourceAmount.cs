/*
 * Wraps a PDouble so resource counts can be added, compared, rounded and saved as strings. Each
 * operator unwraps both sides to plain doubles and wraps the result in a new amount. Implicit
 * conversions let numbers and PDoubles be used as amounts, and let amounts be read as floats or
 * PDoubles.
 */
using System;
using TorroLor;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// Represents an amount of resource; the twin of CurrencyAmount
	/// </summary>
	public struct ResourceAmount
	{
		public static readonly ResourceAmount zero = new ResourceAmount(0);
		public static readonly ResourceAmount one = new ResourceAmount(1);
		/// <summary>
		/// Min against max returns the other amount.
		/// </summary>
		public static readonly ResourceAmount max = new ResourceAmount((PDouble)double.MaxValue);

		public readonly PDouble value;

		public ResourceAmount(PDouble value)
		{
			this.value = value;
		}

		/// <summary>
		/// Reads the form ToString writes; anything else gives zero.
		/// </summary>
		public ResourceAmount(string value, bool ignoreNullOrEmptyString = false)
		{
			PDouble pDouble;
			if (PDouble.TryParse(value, out pDouble))
			{
				this.value = pDouble;
				return;
			}
			this.value = new PDouble(0);
			// Only a null or empty string with ignoreNullOrEmptyString set skips the warning: ""
			// with the flag gives zero silently, while "abc" warns either way.
			if (!ignoreNullOrEmptyString || !string.IsNullOrEmpty(value))
			{
				Debug.LogWarningFormat("Resource Amount not parsed: {0}", value);
			}
		}

		public static ResourceAmount Parse(string value)
		{
			return new ResourceAmount(value);
		}

		public static ResourceAmount Min(ResourceAmount a1, ResourceAmount a2)
		{
			// Ties return a2, which equals a1 anyway.
			return a1 < a2 ? a1 : a2;
		}

		public static ResourceAmount operator+(ResourceAmount a)
		{
			return a;
		}

		public static ResourceAmount operator-(ResourceAmount a)
		{
			return new ResourceAmount(-a.value.Value);
		}

		public static ResourceAmount operator+(ResourceAmount a1, ResourceAmount a2)
		{
			return new ResourceAmount(a1.value.Value + a2.value.Value);
		}

		public static ResourceAmount operator-(ResourceAmount a1, ResourceAmount a2)
		{
			// Nothing clamps the result, so amounts can go negative, e.g. 3 - 5 gives -2.
			return new ResourceAmount(a1.value.Value - a2.value.Value);
		}

		public static ResourceAmount operator*(ResourceAmount a1, ResourceAmount a2)
		{
			return new ResourceAmount(a1.value.Value * a2.value.Value);
		}

		public static ResourceAmount operator/(ResourceAmount a1, ResourceAmount a2)
		{
			// A zero divisor follows double rules and gives infinity or NaN instead of throwing.
			return new ResourceAmount(a1.value.Value / a2.value.Value);
		}

		public static bool operator==(ResourceAmount a1, ResourceAmount a2)
		{
			// Exact double comparison, so 0.1 + 0.2 is not equal to 0.3.
			return a1.value.Value == a2.value.Value;
		}

		public static bool operator!=(ResourceAmount a1, ResourceAmount a2)
		{
			return a1.value.Value != a2.value.Value;
		}

		public static bool operator<(ResourceAmount a1, ResourceAmount a2)
		{
			return a1.value.Value < a2.value.Value;
		}

		public static bool operator>(ResourceAmount a1, ResourceAmount a2)
		{
			return a1.value.Value > a2.value.Value;
		}

		public static bool operator<=(ResourceAmount a1, ResourceAmount a2)
		{
			return a1.value.Value <= a2.value.Value;
		}

		public static bool operator>=(ResourceAmount a1, ResourceAmount a2)
		{
			return a1.value.Value >= a2.value.Value;
		}

		public static implicit operator ResourceAmount(int amount)
		{
			return new ResourceAmount(amount);
		}

		public static implicit operator ResourceAmount(long amount)
		{
			return new ResourceAmount(amount);
		}

		public static implicit operator ResourceAmount(float amount)
		{
			return new ResourceAmount(amount);
		}

		public static implicit operator ResourceAmount(double amount)
		{
			return new ResourceAmount(amount);
		}

		public static implicit operator ResourceAmount(PDouble amount)
		{
			return new ResourceAmount(amount);
		}

		/// <summary>
		/// Implicit, so an amount can be used as a time or a ratio: ResourceProvider turns 1 / speed
		/// into seconds.
		/// </summary>
		public static implicit operator float(ResourceAmount amount)
		{
			// Narrowing to float rounds large counts, e.g. 16777217 reads as 16777216.
			return (float)amount.value.Value;
		}

		public static implicit operator PDouble(ResourceAmount amount)
		{
			return amount.value;
		}

		public override bool Equals(object o)
		{
			return o is ResourceAmount && Equals((ResourceAmount)o);
		}

		public bool Equals(ResourceAmount o)
		{
			// double.Equals, unlike ==, counts NaN as equal to NaN.
			return value.Value.Equals(o.value.Value);
		}

		public override int GetHashCode()
		{
			// Hashes the same double that Equals compares, so equal amounts hash alike.
			return value.Value.GetHashCode();
		}

		public ResourceAmount Ceil()
		{
			// Rounds up, e.g. 2.1 to 3 and -2.1 to -2.
			return new ResourceAmount(Math.Ceiling(value.Value));
		}

		public ResourceAmount Floor()
		{
			// Rounds down, e.g. 2.9 to 2 and -2.1 to -3.
			return new ResourceAmount(Math.Floor(value.Value));
		}

		/// <summary>
		/// The protected form of the value, read back by Parse and the string constructor.
		/// </summary>
		public override string ToString()
		{
			return value.ToString();
		}
	}
}
