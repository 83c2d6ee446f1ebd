/*
 * The calibration table (job 7): compounds matched by retention time, standards recorded as levels,
 * persistence, and the curve fits, started behind the key at Cmpd.Init.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using U2000.calibrate;
using Xunit;

namespace U2000.Tests
{
	public class CalibrateTests
	{
		/// <summary>
		/// Builds a table of compounds at the given retention times, named c0, c1, … in order, so
		/// tests can index List by position.
		/// </summary>
		static Cmpds table(params float[] rts)
		{
			var t = new Cmpds();
			for(int i=0; i<rts.Length; i++)
				t.AddCompound(rts[i]).name = "c" + i;
			return t;
		}

		[Fact]
		public void Job()
		{
			float[] rts = {2.05f, 4.0f};
			var t = table(rts);
			Assert.Equal(2, t.List.Count);
			var u = Trace.Sample();
			// The sample trace gives each compound one level from its nearest peak; the file name
			// is the last part of fullname "/data/std1.cdf".
			Assert.True(t.AddStand(u));
			for(int i=0; i<2; i++)
			{
				var p = u.FindNearest(rts[i]);
				var l = Assert.Single(t.List[i].levels);
				Assert.Equal(new object[] {"std1.cdf", "mAu", p.area, p.height}, new object[] {l.file, l.unit, l.area, l.height});
				// PeakRT must be the mean of the compound's set time and the apex time of the peak
				// found, so 2.05 and an apex near 2.0 give about 2.025.
				Assert.Equal((rts[i] + p.pkv.X) / 2, t.List[i].PeakRT, 5);
			}
		}

		[Fact]
		public void Matching()
		{
			var t = table(2.0f, 4.0f);
			// A new time of 2.005 returns the existing 2.0 compound, and 4.05 still finds 4.0,
			// while 3.0 finds nothing.
			Assert.Same(t.List[0], t.AddCompound(2.005f));
			Assert.Same(t.List[1], t.FindCompound(4.05f));
			Assert.Null(t.FindCompound(3.0f));

			// Answer.Next is armed before the call because the message box blocks until its timer
			// sets the result; an empty trace makes AddStand fail under the Calibrate caption.
			Answer.Next(DialogResult.OK);
			Assert.False(t.AddStand(new data.ChromatogramData()));
			Assert.Equal(UiTexts.Messages.Calibrate, Answer.Caption);

			t = table(2.0f, 3.5f);	// 3.5 无峰
			// The 3.5 compound has no peak, so AddStand asks: Cancel records nothing, OK records
			// levels only for compounds that matched.
			Answer.Next(DialogResult.Cancel);
			Assert.False(t.AddStand(Trace.Sample()));
			Assert.Empty(t.List[0].levels);
			Answer.Next(DialogResult.OK);
			Assert.True(t.AddStand(Trace.Sample()));
			Assert.Single(t.List[0].levels);
			Assert.Empty(t.List[1].levels);
		}

		[Fact]
		public void Persistence()
		{
			var t = table(2.0f, 4.0f);
			t.AddStand(Trace.Sample());
			t.List[0].levels[0].Amount = 5;
			t.List[0].func.fit = CurveFit.Cubic;
			t.List[1].istd = t.List[0];
			// A Write/Read round trip and a From copy must both be Identical, and istd must point
			// into the new table, not the old one.
			var ms = new MemoryStream();
			t.Write(new BinaryWriter(ms));
			var r = new Cmpds();
			r.Read(new BinaryReader(new MemoryStream(ms.ToArray())));
			var c = new Cmpds();
			c.From(t);
			foreach(var x in new[] {r, c})
			{
				Assert.True(x.Identical(t));
				Assert.Same(x.List[0], x.List[1].istd);
			}
		}

		// 不经加密锁: 从 Cmpd.Init 开始; c 缺省为新组分
		internal static CurveFunc fit(CurveFit f, OriStyle o, float[] xs, float[] ys, bool enough = true, Cmpd c = null)
		{
			c = c ?? new Cmpd(new Cmpds());
			c.func.fit = f;
			c.func.ori = o;
			for(int i=0; i<xs.Length; i++)
			{
				// Each x becomes a level response and each y its amount; height stays 0 because
				// Init selects RespStyle.Area.
				c.levels.AddRec("s", "mAu", xs[i], 0);
				c.levels[i].Amount = ys[i];
			}
			c.Init(RespStyle.Area, AmtStyle.Origin);
			// Coefficients are computed only when Fill_FuncPts finds enough points, but CalcuDisLg
			// and FinalProc run in both cases.
			Assert.Equal(enough, c.Fill_FuncPts());
			if(enough)
				c.func.Calcu_coefs();
			c.CalcuDisLg();
			c.FinalProc();
			return c.func;
		}

		[Fact]
		public void Linear()
		{
			var f = fit(CurveFit.Linear, OriStyle.Ignore, new[] {10f, 20, 40}, new[] {1f, 2, 4});
			// (10,1), (20,2) and (40,4) lie on y = 0.1x, so coefs[0] (the constant) is 0, the
			// slope is 0.1, x = 30 gives 3 and r2 is 1.
			Assert.Equal(0, f.coefs[0], 9);
			Assert.Equal(0.1, f.coefs[1], 9);
			Assert.Equal(3, f.Calcu(30), 5);
			Assert.Equal(1, f.r2, 5);
			Assert.Equal("y = 0.1x + 0", f.legend);
		}

		[Theory]
		[InlineData(CurveFit.Quadratic)]
		[InlineData(CurveFit.Cubic)]
		public void Polynomial(CurveFit k)
		{
			// y = 3 - 2x + x^2 (+ x^3)
			System.Func<float, float> y = x => 3 - 2 * x + x * x + (k == CurveFit.Cubic ? x * x * x : 0);
			// Five exact points fix the polynomial, so x = 6 must give y(6): 27 for the quadratic,
			// 243 for the cubic.
			var f = fit(k, OriStyle.Ignore, new[] {1f, 2, 3, 4, 5}, new[] {y(1), y(2), y(3), y(4), y(5)});
			Assert.Equal(y(6), f.Calcu(6), 3);
		}

		[Fact]
		public void PtToPtAndFree()
		{
			var f = fit(CurveFit.PtToPt, OriStyle.Ignore, new[] {10f, 20, 40}, new[] {1f, 4, 5});
			// Neighbouring points are joined by lines: 15 gives 2.5 and 30 gives 4.5, and 50
			// extends the last segment to 5.5.
			Assert.Equal(new[] {2.5f, 4.5f, 5.5f}, new[] {f.Calcu(15), f.Calcu(30), f.Calcu(50)});
			f = fit(CurveFit.Free, OriStyle.Ignore, new[] {10f, 20}, new[] {1f, 3});
			Assert.Equal(5, f.Calcu(40), 5);	// 0.125 x
		}

		[Fact]
		public void Origin()
		{
			var f = fit(CurveFit.Linear, OriStyle.Pass, new[] {10f}, new[] {1f});
			Assert.Equal(new[] {0, 0.1}, f.coefs, new Near());
			// Pass forces the single point (10,1) through zero, so the slope is 0.1. With adds
			// (0,0) as a point, and least squares over (0,0), (10,2), (20,3) gives a slope of
			// 30/200 = 0.15 and an intercept of 5/3 - 1.5 = 1/6.
			f = fit(CurveFit.Linear, OriStyle.With, new[] {10f, 20}, new[] {2f, 3});
			Assert.Equal(new System.Drawing.PointF(0, 0), f.points[0]);
			Assert.Equal(new[] {1 / 6.0, 0.15}, f.coefs, new Near());
		}

		class Near : System.Collections.Generic.IEqualityComparer<double>
		{
			public bool Equals(double a, double b) { return System.Math.Abs(a - b) < 1e-9; }
			/// <summary>
			/// The constant hash leaves every comparison to Equals, which has a tolerance of 1e-9.
			/// </summary>
			public int GetHashCode(double a) { return 0; }
		}

		[Theory]
		[InlineData(CurveFit.Linear, OriStyle.Ignore, 1)]
		[InlineData(CurveFit.Quadratic, OriStyle.Ignore, 2)]
		[InlineData(CurveFit.Cubic, OriStyle.Pass, 2)]
		public void TooFew(CurveFit k, OriStyle o, int n)
		{
			// One point for a line, two for a quadratic, and two for a cubic through the origin
			// are too few, so Fill_FuncPts must return false.
			fit(k, o, new[] {10f, 20}.Take(n).ToArray(), new[] {1f, 2}, false);
		}
	}
}
