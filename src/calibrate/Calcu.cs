/*
 * The calculation settings of a chromatogram: which peaks the report lists, how unidentified
 * peaks are quantified, how widths and column performance are measured, and custom formulas.
 */
using System.Collections.Generic;

namespace U2000.calibrate
{
	public class Calcu
	{
		public int ResultStyle = 0;		// 0 全部峰, 1 已定性峰, 2 每组分一行
		public bool HideInternal = false;	// 隐藏内标峰
		public RespStyle UncalStyle = RespStyle.Area;
		public float UncalFactor = 1;
		public bool UseAmtScale = false;
		public float AmtScaleF = 1;		// 浓度修正系数
		public CalcuCriteria WidthStyle = CalcuCriteria.China;
		public float Width0 = 50;		// Custom: 峰宽所在峰高 %
		public float Width1 = 5;		// Custom: 拖尾因子所在峰高 %
		public CalcuCriteria EfficiencyStyle = CalcuCriteria.China;
		public CalcuCriteria ResolutionStyle = CalcuCriteria.China;
		public float UnretainT = 0;		// 死时间, 分钟
		public float ColumnL = 0;		// 柱长
		public List<string> CusCalcus = new List<string>();	// 自定义计算公式
	}
}
