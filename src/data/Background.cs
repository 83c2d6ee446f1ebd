/*
 * A blank run recorded under the same conditions: ChromatogramData smooths it, and analyse
 * subtracts its smooth from the signal point by point.
 */
using System.Collections.Generic;

namespace U2000.data
{
	public class Background
	{
		public List<float> ordinate_values = new List<float>();   // 纵坐标
		public List<float> smooth = new List<float>();            // 平滑后
	}
}
