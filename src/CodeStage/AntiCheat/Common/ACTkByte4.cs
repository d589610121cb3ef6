/*
 * Four bytes at explicit offsets 0 to 3, giving a fixed byte-by-byte view of a four-byte value.
 */
using System;
using System.Runtime.InteropServices;

namespace CodeStage.AntiCheat.Common
{
	/// <remarks>AntiCheat library internal usage only!</remarks>
	[Serializable, StructLayout(LayoutKind.Explicit)]
	public struct ACTkByte4
	{
		[FieldOffset(0)]
		public byte b1;
		[FieldOffset(1)]
		public byte b2;
		[FieldOffset(2)]
		public byte b3;
		[FieldOffset(3)]
		public byte b4;
	}
}
