/*
 * Holds a 16.16 fixed-point number as a double and reads or writes it as four big-endian bytes
 * whose 32-bit integer is the value times 65536; implicit conversions let it stand in for double
 * or bool.
 */
namespace BlitzTool {
	using System;
	using System.Collections.Generic;

	public struct BlitzQuick : BlitzType {
		/// <summary>16.16</summary>
		public const double ConversionMultiplier = 65536;
		public double value;
		public const int SizeOf = 4;

		public void FromByteArray(IList<byte> array, int offset) {
			// Bytes are reversed so a little-endian BitConverter reads them big-endian; for
			// example 00 01 80 00 gives 98304, divided by 65536 is 1.5.
			value = BitConverter.ToInt32(new byte[] { array[3 + offset], array[2 + offset], array[1 + offset], array[0 + offset] }, 0) / ConversionMultiplier;
		}
		public void ToByteArray(IList<byte> array, int offset) {
			// The cast truncates toward zero, so 1.5 becomes 98304 and is written most significant
			// byte first.
			int a = (int)(value * ConversionMultiplier);
			array[offset] = (byte)(a >> 24);
			array[1 + offset] = (byte)(a >> 16);
			array[2 + offset] = (byte)(a >> 8);
			array[3 + offset] = (byte)a;
		}

		public static implicit operator BlitzQuick(double d) {
			return new BlitzQuick() { value = d };
		}
		public static implicit operator double(BlitzQuick d) {
			return d.value;
		}
		public static implicit operator BlitzQuick(bool d) {
			// True maps to -1, while reading back treats any nonzero value as true.
			return new BlitzQuick() { value = d ? -1 : 0 };
		}
		public static implicit operator bool(BlitzQuick d) {
			return d.value != 0;
		}
	}
}
