/*
 * Delegate shapes for reading from and writing to binary streams.
 */
using U2000.data;

namespace U2000
{
	public delegate void ReadB(System.IO.BinaryReader br);
	public delegate void WriteB(System.IO.BinaryWriter bw);
}
