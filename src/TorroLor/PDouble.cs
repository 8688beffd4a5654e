/*
 * Keeps a double in memory only in scrambled form and decodes it on every read of Value. The raw
 * IEEE bits are XORed with a random per-instance key and then bitwise inverted. Each operator and
 * conversion decodes its operands, computes with plain doubles and wraps the result in a new
 * instance with a freshly drawn key. ToString and Parse or TryParse round-trip the stored bits and
 * the key, checked by a hash of the decoded bits; a string that fails the check yields zero.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace TorroLor
{
	/// <summary>
	/// The explicit layout makes value and offset share the same eight bytes, so writing the double
	/// sets exactly the bits that offset then scrambles in place; key sits after them and does not
	/// overlap.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct PDouble
	{
		[FieldOffset(0)]
		double value;
		[FieldOffset(0)]
		long offset;

		[FieldOffset(8)]
		long key;

		static System.Random rnd = new System.Random();

		public PDouble (double value)
		{
			// Zeroes every field first, because a struct constructor must assign all fields before
			// it may call an instance method such as Init.
			this = new PDouble ();
			Init (value);
		}

		/// <summary>
		/// Rebuilds an instance from an already scrambled offset and its key, as Parse needs,
		/// without scrambling again.
		/// </summary>
		PDouble (long offset, long key)
		{
			this.key = key;
			// Needed for definite assignment; value overlaps offset, so offset must be assigned
			// after it or this zero would overwrite it.
			this.value = 0;
			this.offset = offset;
		}

		public double Value {
			get {
				// Keys are drawn from [1000000, 1000000000) and are never 0, so a zero key marks
				// default(PDouble); without this Init its zero bits would decode to all ones, a
				// NaN, instead of 0.
				if (key == 0) {
					Init (0);
				}
				// Copied to a local so its address can be taken; the pointer cast reinterprets the
				// decoded 64 bits as a double with no numeric conversion.
				var tempOffset = Offset;
				unsafe {
					return *((double*)&tempOffset);
				}
			}
		}

		/// <summary>
		/// Undoes Init: with stored s = ~(b ^ key), the XOR gives ~b and the final inversion
		/// restores the original bits b.
		/// </summary>
		long Offset {
			get {
				var tempOffset = offset;
				tempOffset ^= key;
				tempOffset = ~tempOffset;
				return tempOffset;
			}
		}

		/// <summary>
		/// Writes the double's bits through the overlapping value field, then scrambles those same
		/// bits in place to ~(bits ^ key) using the new key.
		/// </summary>
		void Init (double value)
		{
			key = rnd.Next (1000000, 1000000000);
			offset = 0;
			this.value = value;
			offset ^= key;
			offset = ~offset;
		}

		public static PDouble operator + (PDouble v)
		{
			return new PDouble (+v.Value);
		}
		public static PDouble operator - (PDouble v)
		{
			return new PDouble (-v.Value);
		}
		/// <summary>
		/// Like every operator here, this leaves v unchanged and returns a new instance with its
		/// own key.
		/// </summary>
		public static PDouble operator ++ (PDouble v)
		{
			return new PDouble (v.Value + 1);
		}
		public static PDouble operator -- (PDouble v)
		{
			return new PDouble (v.Value - 1);
		}
		public static PDouble operator + (PDouble v1, PDouble v2)
		{
			return new PDouble (v1.Value + v2.Value);
		}
		public static PDouble operator - (PDouble v1, PDouble v2)
		{
			return new PDouble (v1.Value - v2.Value);
		}
		public static PDouble operator * (PDouble v1, PDouble v2)
		{
			return new PDouble (v1.Value * v2.Value);
		}
		public static PDouble operator / (PDouble v1, PDouble v2)
		{
			return new PDouble (v1.Value / v2.Value);
		}
		/// <summary>
		/// Compares decoded doubles, so instances with different keys and stored bits are equal
		/// when their numbers are; NaN equals nothing, itself included.
		/// </summary>
		public static bool operator == (PDouble v1, PDouble v2)
		{
			return v1.Value == v2.Value;
		}
		public static bool operator != (PDouble v1, PDouble v2)
		{
			return v1.Value != v2.Value;
		}
		public static bool operator < (PDouble v1, PDouble v2)
		{
			return v1.Value < v2.Value;
		}
		public static bool operator > (PDouble v1, PDouble v2)
		{
			return v1.Value > v2.Value;
		}
		public static bool operator <= (PDouble v1, PDouble v2)
		{
			return v1.Value <= v2.Value;
		}
		public static bool operator >= (PDouble v1, PDouble v2)
		{
			return v1.Value >= v2.Value;
		}

		public static implicit operator PDouble (int amount)
		{
			return new PDouble (amount);
		}
		public static implicit operator PDouble (long amount)
		{
			return new PDouble (amount);
		}
		public static implicit operator PDouble (float amount)
		{
			return new PDouble (amount);
		}
		public static implicit operator PDouble (double amount)
		{
			return new PDouble (amount);
		}
		/// <summary>
		/// Resolves through PInt's implicit conversion to double; the PFloat and PLong overloads
		/// below go through their own double conversions the same way.
		/// </summary>
		public static implicit operator PDouble (PInt amount)
		{
			return new PDouble (amount);
		}
		public static implicit operator PDouble (PFloat amount)
		{
			return new PDouble (amount);
		}
		public static implicit operator PDouble (PLong amount)
		{
			return new PDouble (amount);
		}

		public static explicit operator int (PDouble amount)
		{
			return (int)amount.Value;
		}
		public static explicit operator long (PDouble amount)
		{
			return (long)amount.Value;
		}
		public static explicit operator float (PDouble amount)
		{
			return (float)amount.Value;
		}
		public static implicit operator double (PDouble amount)
		{
			return amount.Value;
		}

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (null, obj))
				return false;
			// Only a boxed PDouble can match; a boxed PFloat or a plain double holding the same
			// number returns false.
			if (obj.GetType () != GetType ())
				return false;
			var arg = (PDouble)obj;
			return Value == arg.Value;
		}

		public override int GetHashCode ()
		{
			return Value.GetHashCode ();
		}

		public override string ToString ()
		{
			// Emits hash|stored|key, where hash is taken from the decoded 64-bit pattern as a
			// long, not from the double, and stored is the scrambled offset.
			return String.Format ("{0}|{1}|{2}", Offset.GetHashCode (), offset, key);
		}

		public static PDouble Parse (string str)
		{
			// A null string, fewer than three parts or non-numeric text throws here; only a
			// well-formed string whose hash does not match falls back to 0.
			var strs = str.Split (new char[] { '|' });
			int hash = Convert.ToInt32 (strs [0]);
			long val = Convert.ToInt64 (strs [1]);
			long k = Convert.ToInt64 (strs [2]);
			var intProtected = new PDouble (val, k);
			int hash2 = intProtected.Offset.GetHashCode ();
			if (hash == hash2) {
				// Re-wraps the decoded value so the result gets a fresh key instead of keeping the
				// one from the string.
				return new PDouble (intProtected.Value);
			}
			return new PDouble (0);
		}

		/// <summary>
		/// Parse without exceptions: false for malformed input or a hash mismatch, with result 0.
		/// </summary>
		public static bool TryParse (string str, out PDouble result)
		{
			// Assigned before any check, so every false return leaves result at 0.
			result = new PDouble (0);
			var strs = str == null ? new string[0] : str.Split (new char[] { '|' });
			int hash;
			long val, k;
			// Extra parts after the third are ignored, as in Parse.
			if (strs.Length < 3 || !int.TryParse (strs [0], out hash) || !long.TryParse (strs [1], out val) || !long.TryParse (strs [2], out k))
				return false;
			var intProtected = new PDouble (val, k);
			if (hash != intProtected.Offset.GetHashCode ())
				return false;
			result = new PDouble (intProtected.Value);
			return true;
		}
	}
}
