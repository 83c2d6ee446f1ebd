/*
 * Peak detection (job 1), the nearest peak (job 2) and the noise and drift text, on the trace of
 * tests/Trace.cs.
 */
using System;
using U2000.data;
using Xunit;

namespace U2000.Tests
{
	public class AnalysisTests
	{
		/// <summary>
		/// A Gaussian's area is sqrt(2 pi) x height x sigma; sigma is in minutes and area in signal
		/// x seconds, hence the 60.
		/// </summary>
		static readonly double area = Math.Sqrt(2 * Math.PI) * 60;	// Gaussian area / (height x sigma)

		[Fact]
		public void Job()
		{
			var ps = Trace.Sample().analyse.mpeaks;
			double[] t = {2.0, 4.0, 6.0, 7.5, 7.7};
			Assert.Equal(t.Length, ps.Count);
			for(int i=0; i<t.Length; i++)
				Assert.Equal(t[i], ps[i].pkv.X, 0.01);
			// Height and sigma in minutes of the three lone peaks; the third is the negative one.
			double[][] lone = {new[] {10, 0.03}, new[] {5, 0.05}, new[] {-3, 0.04}};
			for(int i=0; i<3; i++)
			{
				// Height ratios must match 1 to two decimal places, and the areas to within 2%.
				Assert.Equal(1, ps[i].height / lone[i][0], 2);
				Assert.InRange(ps[i].area / (lone[i][0] * lone[i][1] * area), 0.98, 1.02);
			}
		}

		[Fact]
		public void Branches()
		{
			var ps = Trace.Sample().analyse.mpeaks;
			// 负峰, 相接峰在峰谷分割
			Assert.False(ps[2].Positive);
			Assert.True(ps[2].area < 0);
			Assert.Equal(ps[3].end.n, ps[4].start.n);
			// At 600 points per minute the shared cut must fall in the valley between 7.5 and 7.7.
			Assert.InRange(ps[3].end.n / 600.0, 7.58, 7.64);
			// The shared boundary lies on the chord from ps[3]'s start to ps[4]'s end, so both
			// peaks share one baseline.
			Assert.Equal(ps[3].start.value + (ps[4].end.value - ps[3].start.value) * (ps[3].end.n - ps[3].start.n) / (ps[4].end.n - ps[3].start.n), ps[3].end.value, 4);

			// 只有噪音, Freq60 为 0
			var cd = new ChromatogramData();
			var r = new Random(2);
			for(int i=0; i<3000; i++)
				cd.ordinate_values.Add((float)(r.NextDouble() * 0.01));
			// Five minutes of uniform noise up to 0.01: nothing rises 3 x noise above the window,
			// so no peak is found.
			cd.analyse.Freq60 = 600;
			cd.Analysis(true, true);
			Assert.Empty(cd.analyse.mpeaks);
			// With Freq60 0 the run gives no peaks and no noise window.
			cd.analyse.Freq60 = 0;
			cd.Analysis(true, true);
			Assert.Empty(cd.analyse.jpeaks);
			Assert.Null(cd.analyse.window);
		}

		[Fact]
		public void Nearest()
		{
			var cd = Trace.Sample();
			// 4.1 min is nearest the apex at 4.0; empty data returns null.
			Assert.Equal(4.0, cd.FindNearest(4.1f).pkv.X, 2);
			Assert.Null(new ChromatogramData().FindNearest(1));
		}

		[Fact]
		public void NoiseAndDrift()
		{
			var cd = Trace.Sample();
			cd.Manual_Execute();
			Assert.InRange(cd.Noise, 0.008, 0.015);
			// The sample's drift must come out between 2.5 and 3.5 per hour.
			Assert.InRange(cd.Drift, 2.5, 3.5);
			Assert.StartsWith(UiTexts.Messages.Noise + ": " + analysis.analyse.sigvalue(cd.Noise, "mAu"), cd.sNoiseDrift);
			Assert.EndsWith(analysis.analyse.sigvalue(cd.Drift, "mAu") + "/hr", cd.sNoiseDrift);
		}
	}
}
