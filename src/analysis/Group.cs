/*
 * A manual integration command with its range and result, the list of them kept by an analyse,
 * and a named group of peaks whose totals are summed over the report rows.
 */
using System;
using System.Collections.Generic;

namespace U2000.analysis
{
	public class ManuCommand
	{
		public ManualStyle style;
		public float t0, t1;		// 分钟
		public string name = "";	// 组名
		public string result = "";	// 执行结果
	}

	public class Integral
	{
		public List<ManuCommand> mcs = new List<ManuCommand>();
	}

	public class Group
	{
		public string name = "";
		public List<peak> peaks = new List<peak>();
		public float area, height, amount, areaPer, heightPer, amountPer;

		// 只累计在报告中的峰
		public void Calculate(peak[] rlt)
		{
			area = height = amount = areaPer = heightPer = amountPer = 0;
			for(int i=0; i<peaks.Count; i++)
			{
				peak p = peaks[i];
				if(Array.IndexOf(rlt, p) < 0)
					continue;
				area += p.area;
				height += p.height;
				amount += p.amount;
				areaPer += p.areaPer;
				heightPer += p.heightPer;
				amountPer += p.amountPer;
			}
		}
	}
}
