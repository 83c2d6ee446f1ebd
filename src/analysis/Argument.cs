/*
 * Analysis settings, a point of a trace by index, and the noise window measured over the first
 * minute of a run.
 */
namespace U2000.analysis
{
	public static class Argument
	{
		public static int filter = 5;	// 平滑点数 (移动平均)
	}

	public class Dot
	{
		public int n;		// 点序号
		public float value;

		public Dot(int n, float value)
		{
			this.n = n;
			this.value = value;
		}
	}

	public class Window
	{
		public float Noise;		// 峰峰值噪音
		public Dot BaseDot0;	// 窗口首点
		public Dot BaseDot;		// 窗口末点, 不足 2 点时为 null
	}
}
