/*
 * Keeps a float in memory only in scrambled form: its 32 raw bits are XORed with a random
 * per-instance key and inverted, and they are decoded back whenever Value is read. Arithmetic,
 * comparisons and conversions all run on decoded floats, and each result is a new instance with
 * its own key. ToString writes the scrambled bits, the key and a check hash. Parse and TryParse
 * rebuild from that text and re-key the value, or give 0 when the hash disagrees.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace TorroLor
{
	/// <summary>
	/// value and offset overlap in bytes 0 to 3, so the float written in Init is scrambled in place
	/// as an int; key starts at byte 8, leaving bytes 4 to 7 unused.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct PFloat
	{
		[FieldOffset(0)]
		float value;
		[FieldOffset(0)]
		int offset;

		[FieldOffset(8)]
		int key;

		static System.Random rnd = new System.Random();

		public PFloat (float value)
		{
			// Clearing all fields satisfies the struct rule that every field be assigned before
			// Init, an instance method, can run.
			this = new PFloat ();
			Init (value);
		}

		PFloat (int offset, int key)
		{
			this.key = key;
			// Assigned only for definite assignment and before offset, since both share the same
			// four bytes.
			this.value = 0;
			this.offset = offset;
		}

		public float Value {
			get {
				// A default PFloat has key 0, which Init never draws; the zero bits would
				// otherwise decode to ~0, a NaN pattern, so it is first set to a keyed 0.
				if (key == 0) {
					Init (0);
				}
				var tempOffset = Offset;
				unsafe {
					// Reinterprets the decoded int bits as a float through a pointer instead of
					// converting the number.
					return *((float*)&tempOffset);
				}
			}
		}

		int Offset {
			get {
				var tempOffset = offset;
				tempOffset ^= key;
				// With stored s = ~(b ^ key), XOR with key yields ~b and inversion yields b, the
				// float's original bits.
				tempOffset = ~tempOffset;
				return tempOffset;
			}
		}

		void Init (float value)
		{
			// Each call draws a new key, so re-initialising the same number still changes the
			// stored bits.
			key = rnd.Next (1000000, 1000000000);
			offset = 0;
			this.value = value;
			offset ^= key;
			offset = ~offset;
		}

		public static PFloat operator + (PFloat v)
		{
			return new PFloat (+v.Value);
		}
		public static PFloat operator - (PFloat v)
		{
			return new PFloat (-v.Value);
		}
		/// <summary>
		/// Returns a new keyed instance holding Value + 1; the operand itself is never mutated.
		/// </summary>
		public static PFloat operator ++ (PFloat v)
		{
			return new PFloat (v.Value + 1);
		}
		public static PFloat operator -- (PFloat v)
		{
			return new PFloat (v.Value - 1);
		}
		public static PFloat operator + (PFloat v1, PFloat v2)
		{
			return new PFloat (v1.Value + v2.Value);
		}
		public static PFloat operator - (PFloat v1, PFloat v2)
		{
			return new PFloat (v1.Value - v2.Value);
		}
		public static PFloat operator * (PFloat v1, PFloat v2)
		{
			return new PFloat (v1.Value * v2.Value);
		}
		public static PFloat operator / (PFloat v1, PFloat v2)
		{
			return new PFloat (v1.Value / v2.Value);
		}
		/// <summary>
		/// Equality is on decoded floats, independent of the keys in use.
		/// </summary>
		public static bool operator == (PFloat v1, PFloat v2)
		{
			return v1.Value == v2.Value;
		}
		public static bool operator != (PFloat v1, PFloat v2)
		{
			return v1.Value != v2.Value;
		}
		public static bool operator < (PFloat v1, PFloat v2)
		{
			return v1.Value < v2.Value;
		}
		public static bool operator > (PFloat v1, PFloat v2)
		{
			return v1.Value > v2.Value;
		}
		public static bool operator <= (PFloat v1, PFloat v2)
		{
			return v1.Value <= v2.Value;
		}
		public static bool operator >= (PFloat v1, PFloat v2)
		{
			return v1.Value >= v2.Value;
		}

		public static implicit operator PFloat (int amount)
		{
			return new PFloat (amount);
		}
		public static implicit operator PFloat (long amount)
		{
			return new PFloat (amount);
		}
		public static implicit operator PFloat (float amount)
		{
			return new PFloat (amount);
		}
		/// <summary>
		/// Explicit because double to float loses precision; large doubles become infinity.
		/// </summary>
		public static explicit operator PFloat (double amount)
		{
			return new PFloat ((float)amount);
		}
		public static implicit operator PFloat (PInt amount)
		{
			return new PFloat (amount);
		}
		public static implicit operator PFloat (PLong amount)
		{
			return new PFloat (amount);
		}
		/// <summary>
		/// Uses PDouble's explicit float conversion to narrow first.
		/// </summary>
		public static explicit operator PFloat (PDouble amount)
		{
			return new PFloat ((float)amount);
		}

		public static explicit operator int (PFloat amount)
		{
			return (int)amount.Value;
		}
		public static explicit operator long (PFloat amount)
		{
			return (long)amount.Value;
		}
		public static implicit operator float (PFloat amount)
		{
			return amount.Value;
		}
		/// <summary>
		/// float widens to double without loss, so this conversion is implicit.
		/// </summary>
		public static implicit operator double (PFloat amount)
		{
			return amount.Value;
		}

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (null, obj))
				return false;
			// Requires a boxed PFloat, so a boxed PDouble with the same number is not equal.
			if (obj.GetType () != GetType ())
				return false;
			var arg = (PFloat)obj;
			return Value == arg.Value;
		}

		public override int GetHashCode ()
		{
			return Value.GetHashCode ();
		}

		public override string ToString ()
		{
			// The first field hashes the decoded bit pattern as an int, which Parse recomputes
			// from the other two fields to detect altered text.
			return String.Format ("{0}|{1}|{2}", Offset.GetHashCode (), offset, key);
		}

		public static PFloat Parse (string str)
		{
			// Convert.ToInt32 throws on malformed numbers and indexing throws when fewer than
			// three parts exist; TryParse below reports these as false instead.
			var strs = str.Split (new char[] { '|' });
			int hash = Convert.ToInt32 (strs [0]);
			int val = Convert.ToInt32 (strs [1]);
			int k = Convert.ToInt32 (strs [2]);
			var intProtected = new PFloat (val, k);
			int hash2 = intProtected.Offset.GetHashCode ();
			if (hash == hash2) {
				// Copying through Value gives the result a new key rather than the one read from
				// the string.
				return new PFloat (intProtected.Value);
			}
			return new PFloat (0);
		}

		/// <summary>
		/// Parse without exceptions: false for malformed input or a hash mismatch, with result 0.
		/// </summary>
		public static bool TryParse (string str, out PFloat result)
		{
			result = new PFloat (0);
			// A null string becomes an empty array so the length test rejects it instead of
			// throwing.
			var strs = str == null ? new string[0] : str.Split (new char[] { '|' });
			int hash;
			int val, k;
			if (strs.Length < 3 || !int.TryParse (strs [0], out hash) || !int.TryParse (strs [1], out val) || !int.TryParse (strs [2], out k))
				return false;
			var intProtected = new PFloat (val, k);
			if (hash != intProtected.Offset.GetHashCode ())
				return false;
			result = new PFloat (intProtected.Value);
			return true;
		}
	}
}
