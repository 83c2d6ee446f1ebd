// The trace of the issues: 10 min at 600 points/min, baseline 1 rising 0.05/min, uniform noise
// 0.01 peak to peak, peaks at 2.0 and 4.0 min, a dip at 6.0 and a touching pair at 7.5 / 7.7.
using System;
using U2000.data;

namespace U2000.Tests
{
	static class Trace
	{
		public static ChromatogramData Sample(float noise = 0.01f)
		{
			var cd = new ChromatogramData { fullname = "/data/std1.cdf" };
			var r = new Random(1);
			for(int i=0; i<6000; i++)
			{
				double t = i / 600.0;
				cd.ordinate_values.Add((float)(1 + 0.05 * t + (r.NextDouble() - 0.5) * noise + g(t, 2, 10, 0.03)
					+ g(t, 4, 5, 0.05) - g(t, 6, 3, 0.04) + g(t, 7.5, 6, 0.04) + g(t, 7.7, 4, 0.04)));
			}
			cd.analyse.Freq60 = 600;
			cd.Analysis(true, true);
			return cd;
		}

		public static double g(double t, double c, double h, double s)
		{
			return h * Math.Exp(-(t - c) * (t - c) / (2 * s * s));
		}
	}
}
