/*
 * Element type codes numbered 1 to 6, running from byte to double.
 */
namespace U2000.data
{
	public enum NC_Type
	{
		NC_BYTE = 1,
		NC_CHAR = 2,
		NC_SHORT = 3,
		NC_INT = 4,
		NC_FLOAT = 5,
		NC_DOUBLE = 6
	}
}
