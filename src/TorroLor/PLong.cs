/*
 * Stores a long only as ~(value ^ key) with a random per-instance key, and decodes it with the
 * same two steps on every read of Value. Operators and conversions decode their operands and
 * return new instances with fresh keys. Comparisons and Equals use decoded numbers. ToString and
 * Parse exchange the scrambled field, the key and a check hash, and Parse re-keys whatever it
 * accepts.
 */
using System;
using UnityEngine;

namespace TorroLor
{
	public struct PLong
	{
		long value;

		/// <summary>
		/// Although declared long, keys come from Random.Next and so fit in the non-negative int
		/// range.
		/// </summary>
		long key;

		static System.Random rnd = new System.Random();

		public PLong (long value)
		{
			this = new PLong ();
			Init (value);
		}

		/// <summary>
		/// Used by Parse to rebuild from scrambled text without encoding again.
		/// </summary>
		PLong (long value, long key)
		{
			this.value = value;
			this.key = key;
		}

		public long Value {
			get {
				// A zero key can only come from default(PLong); Init gives it a real key so it
				// reads as 0 instead of ~0 = -1.
				if (key == 0) {
					Init (0);
				}
				return ~(value ^ key);
			}
		}

		void Init (long value)
		{
			this.value = value;
			// The int from Random.Next widens to long before the XOR, so the upper 32 bits of
			// value are flipped only by the inversion.
			key = rnd.Next (1000000, 1000000000);
			this.value = ~(value ^ key);
		}

		public static PLong operator + (PLong v)
		{
			return new PLong (+v.Value);
		}
		public static PLong operator - (PLong v)
		{
			return new PLong (-v.Value);
		}
		public static PLong operator ++ (PLong v)
		{
			return new PLong (v.Value + 1);
		}
		public static PLong operator -- (PLong v)
		{
			return new PLong (v.Value - 1);
		}
		/// <summary>
		/// Results wrap on overflow in the default unchecked context; division by a zero Value
		/// throws.
		/// </summary>
		public static PLong operator + (PLong v1, PLong v2)
		{
			return new PLong (v1.Value + v2.Value);
		}
		public static PLong operator - (PLong v1, PLong v2)
		{
			return new PLong (v1.Value - v2.Value);
		}
		public static PLong operator * (PLong v1, PLong v2)
		{
			return new PLong (v1.Value * v2.Value);
		}
		public static PLong operator / (PLong v1, PLong v2)
		{
			return new PLong (v1.Value / v2.Value);
		}
		public static bool operator == (PLong v1, PLong v2)
		{
			return v1.Value == v2.Value;
		}
		public static bool operator != (PLong v1, PLong v2)
		{
			return v1.Value != v2.Value;
		}
		public static bool operator < (PLong v1, PLong v2)
		{
			return v1.Value < v2.Value;
		}
		public static bool operator > (PLong v1, PLong v2)
		{
			return v1.Value > v2.Value;
		}
		public static bool operator <= (PLong v1, PLong v2)
		{
			return v1.Value <= v2.Value;
		}
		public static bool operator >= (PLong v1, PLong v2)
		{
			return v1.Value >= v2.Value;
		}

		public static implicit operator PLong (int amount)
		{
			return new PLong (amount);
		}
		public static implicit operator PLong (long amount)
		{
			return new PLong (amount);
		}
		public static explicit operator PLong (float amount)
		{
			return new PLong ((long)amount);
		}
		public static explicit operator PLong (double amount)
		{
			return new PLong ((long)amount);
		}
		public static implicit operator PLong (PInt amount)
		{
			return new PLong (amount);
		}
		public static explicit operator PLong (PFloat amount)
		{
			return new PLong ((long)amount);
		}
		public static explicit operator PLong (PDouble amount)
		{
			return new PLong ((long)amount);
		}

		public static explicit operator int(PLong amount)
		{
			return (int)amount.Value;
		}
		public static implicit operator long(PLong amount)
		{
			return amount.Value;
		}
		/// <summary>
		/// Converting to float or double can round long values larger than 2^24 or 2^53
		/// respectively.
		/// </summary>
		public static implicit operator float(PLong amount)
		{
			return amount.Value;
		}
		public static implicit operator double(PLong amount)
		{
			return amount.Value;
		}

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (null, obj))
				return false;
			if (obj.GetType() != GetType())
				return false;
			var arg = (PLong)obj;
			return Value == arg.Value;
		}

		public override int GetHashCode ()
		{
			return Value.GetHashCode ();
		}

		public override string ToString ()
		{
			// long.GetHashCode folds 64 bits into an int, so unlike PInt the first field is not
			// the number itself.
			return String.Format ("{0}|{1}|{2}", Value.GetHashCode (), value, key);
		}

		public static PLong Parse (string str)
		{
			var strs = str.Split (new char[]{ '|' });
			// The hash is parsed as an int while the other two fields are parsed as longs.
			int hash = Convert.ToInt32 (strs [0]);
			long val = Convert.ToInt64 (strs [1]);
			long k = Convert.ToInt64 (strs [2]);
			var intProtected = new PLong (val, k);
			int hash2 = intProtected.Value.GetHashCode ();
			if (hash == hash2) {
				return new PLong (intProtected.Value);
			}
			return new PLong (0);
		}
	}
}
