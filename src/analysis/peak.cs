/*
 * One peak of an analyse: its start and end on a straight baseline, its apex, height and area,
 * and the report values filled by ChromatogramData.Calculate and Make: amount through the
 * compound's curve, widths and column performance, percentages and custom formulas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using U2000.calibrate;

namespace U2000.analysis
{
	public class peak
	{
		public analyse owner;
		public bool Positive = true;
		/// <summary>
		/// start.value and end.value are baseline heights, not signal samples.
		/// </summary>
		public Dot start, end;		// value 为该处基线
		public PointF pkv;			// 峰顶: X 分钟, Y 信号
		public float height;		// 峰顶离基线的高, 负峰为负
		public float area;			// 信号 x 秒
		public bool calib = false;	// 已被标样使用
		public string GroupName = "";

		// 结果
		public Cmpd cmpd;
		public float amount, heightPer, areaPer, amountPer;
		public CalcuCriteria WidthStyle;
		public float Width0 = 50, Width1 = 5;
		public float width, tailing, plates, hetp, k, resolution;
		public float[] cus = new float[0];

		public bool IsOtherISTD		// 是其他组分的内标
		{
			get { return cmpd != null && cmpd.owner.List.Exists(c => c.istd == cmpd); }
		}

		internal peak copy()
		{
			// MemberwiseClone shares owner, cmpd and the cus array; only the boundary Dots are
			// new, so moving the copy's bounds leaves the original alone.
			peak p = (peak)MemberwiseClone();
			p.start = new Dot(start.n, start.value);
			p.end = new Dot(end.n, end.value);
			return p;
		}

		internal bool valid		// 峰顶在基线的峰向一侧
		{
			get { return Positive ? height > 0 : height < 0; }
		}

		internal float basev(int i)
		{
			return analyse.line(start.n, start.value, end.n, end.value, i);
		}

		float dev(int i)	// 峰向一侧离基线的高
		{
			// Positive on the peak's own side: negative peaks are flipped so the same tests work
			// for both.
			return (owner.signal[i] - basev(i)) * (Positive ? 1 : -1);
		}

		// 峰顶、峰高和面积 (start 到 end 之前各点)
		internal void measure()
		{
			int top = start.n;
			float sum = 0;
			// Area adds signal minus baseline over start..end-1 and scales it to signal x seconds
			// (each point is 0.1 s at Freq60 600); the apex is the first point farthest on the
			// peak's side.
			for(int i=start.n; i<=end.n; i++)
			{
				if(i < end.n)
					sum += owner.signal[i] - basev(i);
				if(dev(i) > dev(top))
					top = i;
			}
			area = sum * 60 / owner.Freq60;
			height = owner.signal[top] - basev(top);
			pkv = new PointF(top / owner.Freq60, owner.signal[top]);
		}

		public void CalcuAmount(RespStyle respStyle, AmtStyle amtStyle)
		{
			float x = Cmpd.resp(respStyle, area, height), f = 1;
			// With an internal standard, the response is divided by the standard's response and
			// the result scaled by its amount, which is computed first when that standard has no
			// standard of its own; a missing standard peak gives NaN.
			if(cmpd.istd != null)
			{
				peak p = owner.RetPeak(cmpd.istd);
				if(p == null)
				{
					amount = float.NaN;
					return;
				}
				if(p.cmpd.istd == null)
					p.CalcuAmount(respStyle, amtStyle);
				x /= Cmpd.resp(respStyle, p.area, p.height);
				f = p.amount;
			}
			float y = cmpd.func.Calcu(x) * f;
			// The Ln and Lg styles undo the log that Cmpd.Init applied to amounts before fitting.
			if(amtStyle == AmtStyle.LnOrigin)
				y = (float)Math.Exp(y);
			else if(amtStyle == AmtStyle.LgOrigin)
				y = (float)Math.Pow(10, y);
			amount = y;
		}

		public void WidthAndPerform(CalcuCriteria eff, CalcuCriteria res, float unretainT, float columnL)
		{
			float l, r, x = WidthStyle == CalcuCriteria.Custom ? Width0 : 50;
			width = wid(x);
			cross(WidthStyle == CalcuCriteria.Custom ? Width1 : 5, out l, out r);
			// Tailing is (r - l) / (2 (apex - l)) at 5% height by default; a symmetric peak gives
			// 1.
			tailing = (r - l) / (2 * (pkv.X - l));

			x = eff == CalcuCriteria.Custom ? Width0 : 50;
			// At x = 50 this is 8 ln 2 = 5.545 times (t / half-height width) squared.
			plates = (float)(8 * Math.Log(100 / x) * Math.Pow(pkv.X / wid(x), 2));
			hetp = columnL > 0 ? columnL / plates : 0;
			k = unretainT > 0 ? (pkv.X - unretainT) / unretainT : 0;

			x = res == CalcuCriteria.Custom ? Width0 : 50;
			int i = owner.mpeaks.IndexOf(this);
			peak pre = i > 0 ? owner.mpeaks[i-1] : null;
			// Uses the peak before this one in mpeaks; at 50% the factor sqrt(2 ln 2) is about
			// 1.177.
			resolution = pre == null ? 0 : (float)(Math.Sqrt(2 * Math.Log(100 / x)) * (pkv.X - pre.pkv.X) / (wid(x) + pre.wid(x)));
		}

		float wid(float x)
		{
			float l, r;
			cross(x, out l, out r);
			return r - l;
		}

		// 峰高 x% 处前沿、后沿的时间, 线性插值
		void cross(float x, out float l, out float r)
		{
			float h = Math.Abs(height) * x / 100;
			// Walks out from the apex to the first point at or below h on each side, then
			// interpolates toward the neighbour nearer the apex.
			int i = (int)Math.Round(pkv.X * owner.Freq60), j = i;
			while(i > start.n && dev(i) > h)
				i--;
			while(j < end.n && dev(j) > h)
				j++;
			l = (i + (h - dev(i)) / (dev(i+1) - dev(i))) / owner.Freq60;
			r = (j - (h - dev(j)) / (dev(j-1) - dev(j))) / owner.Freq60;
		}

		// 自定义计算: 每个公式是以 area, height, amount, time 为列的表达式
		public bool CalcuCus(List<string> formulas)
		{
			// Each formula becomes a DataTable expression column over the one row; the first one
			// that throws returns false, leaving later entries at 0.
			cus = new float[formulas.Count];
			DataTable t = new DataTable();
			foreach(string c in new string[] {"area", "height", "amount", "time"})
				t.Columns.Add(c, typeof(float));
			DataRow row = t.Rows.Add(area, height, amount, pkv.X);
			for(int i=0; i<formulas.Count; i++)
			try
			{
				cus[i] = Convert.ToSingle(row[t.Columns.Add("c" + i, typeof(float), formulas[i])]);
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
