/*
 * Report rows (job 4), amounts, widths and column performance (job 5), percentages, custom
 * formulas and group totals (job 6), on the trace of tests/Trace.cs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using U2000.analysis;
using U2000.calibrate;
using U2000.data;
using Xunit;

namespace U2000.Tests
{
	public class ResultTests
	{
		static ChromatogramData sample(params float[] rts)
		{
			var cd = Trace.Sample();
			foreach(float rt in rts)
				cd.cmpds.AddCompound(rt);
			return cd;
		}

		[Fact]
		public void Rows()
		{
			// The compound at 9 min has no peak.
			var cd = sample(2, 4, 9);
			var ps = cd.analyse.mpeaks;
			// Style 0 lists all five peaks, style 1 only the two matched peaks, and style 2 adds a
			// row without a peak for the 9-min compound.
			int[] counts = {5, 2, 3};
			for(int s=0; s<3; s++)
			{
				cd.calcu.ResultStyle = s;
				cd.PrepareRltPeaks();
				Assert.Equal(counts[s], cd.RltPeaks.Count);
			}
			var added = cd.RltPeaks[2];
			Assert.Equal(new object[] {9f, cd.cmpds.List[2], false}, new object[] {added.pkv.X, added.cmpd, ps.Contains(added)});
			Assert.Same(cd.cmpds.List[1], ps[1].cmpd);

			cd.cmpds.List[0].istd = cd.cmpds.List[1];
			cd.calcu.HideInternal = true;
			cd.calcu.ResultStyle = 0;
			cd.PrepareRltPeaks();
			// With HideInternal, the peak of the compound used as istd is dropped.
			Assert.Equal(new[] {ps[0], ps[2], ps[3], ps[4]}, cd.RltPeaks);
		}

		[Fact]
		public void Amounts()
		{
			var cd = sample(2, 4, 9);
			var ps = cd.analyse.mpeaks;
			var c = cd.cmpds.List;
			// 曲线拟合在加密锁检查之后, 直接调用
			CalibrateTests.fit(CurveFit.Linear, OriStyle.Ignore, new[] {ps[1].area, 2 * ps[1].area}, new[] {1f, 2}, true, c[1]);
			// c[1] maps its own area to 1, so ps[1] gets 1. c[0] maps the area ratio to 3 × ratio,
			// so ps[0] gets 3·area0/area1. The uncalibrated dip gets UncalFactor × |area|.
			CalibrateTests.fit(CurveFit.Linear, OriStyle.Ignore, new[] {1f, 2}, new[] {3f, 6}, true, c[0]);
			c[0].istd = c[1];
			cd.calcu.UncalFactor = 2;
			cd.PrepareRltPeaks();
			cd.Calculate();
			Assert.Equal(1, ps[1].amount, 4);
			Assert.Equal(3 * ps[0].area / ps[1].area, ps[0].amount, 3);
			Assert.Equal(2 * Math.Abs(ps[2].area), ps[2].amount, 3);

			cd.calcu.UncalStyle = RespStyle.Height;
			c[0].istd = c[2];
			cd.Calculate();
			// Once the istd is the 9-min compound, which has no peak, the amount becomes NaN.
			Assert.True(float.IsNaN(ps[0].amount));
			Assert.Equal(2 * Math.Abs(ps[2].height), ps[2].amount, 3);
		}

		[Fact]
		public void Performance()
		{
			var cd = Trace.Sample();
			var ps = cd.analyse.mpeaks;
			cd.calcu.UnretainT = 1;
			cd.calcu.ColumnL = 250;
			cd.Calculate();
			// σ = 0.03 gives a half-height width of 2.355σ ≈ 0.0706, so plates ≈ 5.54 ×
			// (2/0.0706)² ≈ 4446. k = (2 − 1)/1 = 1, and the first peak's resolution is 0.
			Assert.Equal(0.0706, ps[0].width, 3);
			Assert.InRange(ps[0].plates, 4400, 4480);
			Assert.Equal(1, ps[0].tailing, 1);
			Assert.Equal(250 / ps[0].plates, ps[0].hetp, 4);
			Assert.Equal(1, ps[0].k, 2);
			Assert.Equal(0, ps[0].resolution);
			Assert.InRange(ps[1].resolution, 12.3, 12.7);

			cd.calcu.WidthStyle = cd.calcu.EfficiencyStyle = CalcuCriteria.Custom;
			cd.calcu.Width0 = 10;
			cd.Calculate();
			// A custom width at 1/10 height is 2σ√(2 ln 10), and the plate count it gives stays in
			// the same range.
			Assert.Equal(0.03 * 2 * Math.Sqrt(2 * Math.Log(10)), ps[0].width, 3);
			Assert.InRange(ps[0].plates, 4400, 4480);
		}

		[Fact]
		public void Make()
		{
			var cd = Trace.Sample();
			cd.PrepareRltPeaks();
			cd.Calculate();
			cd.calcu.CusCalcus.Add("area/height");
			cd.analyse.Execute(new ManuCommand { style = ManualStyle.Group, t0 = 7.3f, t1 = 7.9f }, "mAu");
			cd.Make(false);
			var ps = cd.RltPeaks;
			// Positive peaks share 100 %, the dip's share is NaN, area/height fills cus[0], and
			// the group totals its two peaks.
			Assert.Equal(100, ps.Where(p => p.Positive).Sum(p => p.areaPer), 3);
			Assert.True(float.IsNaN(ps[2].areaPer));
			Assert.Equal(ps[0].area / ps[0].height, ps[0].cus[0], 4);
			var g = cd.analyse.groups[0];
			Assert.Equal(ps[3].area + ps[4].area, g.area, 3);
			Assert.Equal(ps[3].areaPer + ps[4].areaPer, g.areaPer, 3);

			cd.calcu.CusCalcus.Add("nosuch * 2");
			cd.calcu.CusCalcus.Add("time");
			ps[1].cus = new float[0];
			cd.Make(true);
			Assert.Equal(100, ps.Sum(p => p.areaPer), 3);
			// An unknown name and "time" both give 0, a peak whose cus is empty stays empty, and
			// Make(true) brings the dip into the 100 % total.
			Assert.Equal(new[] {ps[0].area / ps[0].height, 0, 0}, ps[0].cus);
			Assert.Empty(ps[1].cus);
		}
	}
}
