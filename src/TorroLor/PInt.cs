/*
 * Stores an int only as ~(value ^ key) with a random per-instance key, decoding it on each read of
 * Value. For example, with value 5 and key 1000000 the field holds ~1000005 = -1000006; XOR with
 * the key gives -6, and inversion gives 5. Operators work on decoded ints and return freshly keyed
 * instances. ToString and Parse exchange the scrambled field and key with a check value.
 */
using System;
using UnityEngine;

namespace TorroLor
{
	public struct PInt
	{
		int value;

		int key;

		static System.Random rnd = new System.Random();

		public PInt (int value)
		{
			this = new PInt ();
			Init (value);
		}

		/// <summary>
		/// Takes an already scrambled value with its key, for Parse; nothing is re-encoded.
		/// </summary>
		PInt (int value, int key)
		{
			this.value = value;
			this.key = key;
		}

		public int Value {
			get {
				// Keys are never 0, so 0 means default(PInt); without this Init its fields would
				// decode to ~0 = -1 rather than 0.
				if (key == 0) {
					Init (0);
				}
				return ~(value ^ key);
			}
		}

		void Init (int value)
		{
			// This first write is overwritten two lines later; only the scrambled result of the
			// parameter survives.
			this.value = value;
			key = rnd.Next (1000000, 1000000000);
			this.value = ~(value ^ key);
		}

		public static PInt operator + (PInt v)
		{
			return new PInt (+v.Value);
		}
		public static PInt operator - (PInt v)
		{
			return new PInt (-v.Value);
		}
		public static PInt operator ++ (PInt v)
		{
			return new PInt (v.Value + 1);
		}
		public static PInt operator -- (PInt v)
		{
			return new PInt (v.Value - 1);
		}
		/// <summary>
		/// Arithmetic runs in the default unchecked context, so overflow wraps; division by a zero
		/// Value throws DivideByZeroException.
		/// </summary>
		public static PInt operator + (PInt v1, PInt v2)
		{
			return new PInt (v1.Value + v2.Value);
		}
		public static PInt operator - (PInt v1, PInt v2)
		{
			return new PInt (v1.Value - v2.Value);
		}
		public static PInt operator * (PInt v1, PInt v2)
		{
			return new PInt (v1.Value * v2.Value);
		}
		public static PInt operator / (PInt v1, PInt v2)
		{
			return new PInt (v1.Value / v2.Value);
		}
		public static bool operator == (PInt v1, PInt v2)
		{
			// Compares decoded ints, so two instances holding the same number under different keys
			// are equal.
			return v1.Value == v2.Value;
		}
		public static bool operator != (PInt v1, PInt v2)
		{
			return v1.Value != v2.Value;
		}
		public static bool operator < (PInt v1, PInt v2)
		{
			return v1.Value < v2.Value;
		}
		public static bool operator > (PInt v1, PInt v2)
		{
			return v1.Value > v2.Value;
		}
		public static bool operator <= (PInt v1, PInt v2)
		{
			return v1.Value <= v2.Value;
		}
		public static bool operator >= (PInt v1, PInt v2)
		{
			return v1.Value >= v2.Value;
		}

		public static implicit operator PInt (int amount)
		{
			return new PInt (amount);
		}
		/// <summary>
		/// In the default unchecked context (int) keeps the low 32 bits of a long, so large values
		/// wrap.
		/// </summary>
		public static explicit operator PInt (long amount)
		{
			return new PInt ((int)amount);
		}
		public static explicit operator PInt (float amount)
		{
			return new PInt ((int)amount);
		}
		public static explicit operator PInt (double amount)
		{
			return new PInt ((int)amount);
		}
		/// <summary>
		/// Relies on PLong's explicit int conversion; the PFloat and PDouble overloads below use
		/// theirs.
		/// </summary>
		public static explicit operator PInt (PLong amount)
		{
			return new PInt ((int)amount);
		}
		public static explicit operator PInt (PFloat amount)
		{
			return new PInt ((int)amount);
		}
		public static explicit operator PInt (PDouble amount)
		{
			return new PInt ((int)amount);
		}

		public static implicit operator int (PInt amount)
		{
			return amount.Value;
		}
		public static implicit operator long (PInt amount)
		{
			return amount.Value;
		}
		public static implicit operator float (PInt amount)
		{
			return amount.Value;
		}
		public static implicit operator double (PInt amount)
		{
			return amount.Value;
		}

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (null, obj))
				return false;
			if (obj.GetType () != GetType ())
				return false;
			var arg = (PInt)obj;
			return Value == arg.Value;
		}

		public override int GetHashCode ()
		{
			return Value.GetHashCode ();
		}

		public override string ToString ()
		{
			// int.GetHashCode returns the int itself, so the first field equals the decoded
			// number.
			return String.Format ("{0}|{1}|{2}", Value.GetHashCode (), value, key);
		}

		public static PInt Parse (string str)
		{
			var strs = str.Split (new char[] { '|' });
			int hash = Convert.ToInt32 (strs [0]);
			int val = Convert.ToInt32 (strs [1]);
			int k = Convert.ToInt32 (strs [2]);
			var intProtected = new PInt (val, k);
			// The check compares the first field with the value decoded from the other two; any
			// mismatch gives a new PInt of 0.
			int hash2 = intProtected.Value.GetHashCode ();
			if (hash == hash2) {
				return new PInt (intProtected.Value);
			}
			return new PInt (0);
		}
	}
}
