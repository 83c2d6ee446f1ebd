/*
 * Delegate shapes for reading from and writing to binary streams.
 */

namespace U2000
{
	public delegate void ReadB(System.IO.BinaryReader br);
	public delegate void WriteB(System.IO.BinaryWriter bw);
}
