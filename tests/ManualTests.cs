/*
 * Manual integration (job 3). Without a key Manual_Execute executes nothing; the commands are
 * tried behind the check through analyse.Execute, on the trace of tests/Trace.cs.
 */
using System.Linq;
using U2000.analysis;
using U2000.data;
using Xunit;

namespace U2000.Tests
{
	public class ManualTests
	{
		static ManuCommand mc(ManualStyle s, float t0, float t1 = 0)
		{
			// t1 defaults to 0 for single-time styles such as Split, MoveV and TgntTail.
			return new ManuCommand { style = s, t0 = t0, t1 = t1, name = "G" };
		}

		// 执行一条命令, 返回执行后的峰
		static peak[] run(ChromatogramData cd, ManualStyle s, float t0, float t1 = 0)
		{
			var m = mc(s, t0, t1);
			// m.result becomes the assert message when Execute fails.
			Assert.True(cd.analyse.Execute(m, "mAu"), m.result);
			return cd.analyse.mpeaks.ToArray();
		}

		[Fact]
		public void Job()
		{
			var cd = Trace.Sample();
			cd.analyse.Integral.mcs.AddRange(new[] {mc(ManualStyle.Group, 7.3f, 7.9f), mc(ManualStyle.Delete, 1.9f, 2.1f)});
			// mpeaks is cleared first, so the five peaks found afterwards show that Manual_Execute
			// rebuilds them but applies neither command: the group yields an empty result, the
			// delete yields NoLock, and no groups appear.
			cd.analyse.mpeaks.Clear();
			cd.Manual_Execute();
			Assert.False(GlobalState.General);
			Assert.Equal(new[] {"", UiTexts.Messages.NoLock}, cd.analyse.Integral.mcs.Select(m => m.result));
			Assert.Equal(5, cd.analyse.mpeaks.Count);
			Assert.Empty(cd.analyse.groups);
		}

		[Fact]
		public void Ranges()
		{
			var ps = run(Trace.Sample(), ManualStyle.Delete, 3.9f, 4.1f);
			Assert.DoesNotContain(ps, p => p.pkv.X > 3.9 && p.pkv.X < 4.1);
			// Deleting 3.9–4.1 removes the 4.0 peak and leaves four of the five.
			Assert.Equal(4, ps.Length);

			var cd = Trace.Sample();
			ps = run(cd, ManualStyle.AddPosi, 4.5f, 5.0f);
			var add = ps[2];
			// At 600 points/min, 4.5 and 5.0 min are points 2700 and 3000. The area times 10 must
			// equal the sum of those 300 points minus the straight baseline between the two end
			// values.
			Assert.Equal(new[] {2700, 3000}, new[] {add.start.n, add.end.n});
			Assert.Equal(cd.ordinate_values[2700], add.start.value);
			Assert.Equal(cd.ordinate_values.Skip(2700).Take(300).Sum() - (add.start.value + add.end.value) / 2 * 300, add.area * 10, 1);

			cd = Trace.Sample();
			float pair = cd.analyse.mpeaks[3].area + cd.analyse.mpeaks[4].area;
			// SinglePeak over the touching pair merges it into one peak holding both areas,
			// leaving four peaks.
			Assert.Equal(pair, run(cd, ManualStyle.SinglePeak, 7.3f, 7.9f)[3].area, 1);
			Assert.Equal(4, cd.analyse.mpeaks.Count);

			cd = Trace.Sample();
			run(cd, ManualStyle.Group, 7.3f, 7.9f);
			// Group keeps every peak and puts the last two in a single group.
			Assert.Equal(cd.analyse.mpeaks.Skip(3), cd.analyse.groups.Single().peaks);
		}

		[Fact]
		public void Boundaries()
		{
			var cd = Trace.Sample();
			float whole = cd.analyse.mpeaks[0].area;
			var ps = run(cd, ManualStyle.Split, 2.02f);
			// 2.02 min × 600 places the split at point 1212, and the two halves keep the whole
			// area.
			Assert.Equal(1212, ps[1].start.n);
			Assert.Equal(whole, ps[0].area + ps[1].area, 2);

			ps = run(Trace.Sample(), ManualStyle.MoveV, 7.62f);
			// The valley moved to 7.62 min (point 4572) ends peak 3 and starts peak 4 at the same
			// point.
			Assert.Equal(new[] {4572, 4572}, new[] {ps[3].end.n, ps[4].start.n});

			cd = Trace.Sample();
			float rider = cd.analyse.mpeaks[4].area, pair = rider + cd.analyse.mpeaks[3].area;
			ps = run(cd, ManualStyle.TgntTail, 7.7f);
			// Tangent skimming ends the rider where the main peak ends and moves part of its area
			// to the main peak, so the pair's total is unchanged.
			Assert.Equal(ps[4].end.n, ps[3].end.n);
			Assert.True(ps[4].area < rider);
			Assert.Equal(pair, ps[3].area + ps[4].area, 1);
		}

		[Fact]
		public void Baselines()
		{
			var before = Trace.Sample().analyse.mpeaks[1];
			foreach(var s in new[] {ManualStyle.HoldBase, ManualStyle.ForwH, ManualStyle.BackH})
			{
				var p = run(Trace.Sample(), s, 3.7f, 4.3f)[1];
				Assert.NotEqual(before.area, p.area);
				// Every baseline style changes the area of the 4.0 peak, and the forward and back
				// horizontal styles also make the baseline flat.
				if(s != ManualStyle.HoldBase)
					Assert.Equal(p.start.value, p.end.value);
			}
		}

		[Fact]
		public void NoiseAndDrift()
		{
			var cd = Trace.Sample();
			var m = mc(ManualStyle.Noise, 0.1f, 0.9f);
			Assert.True(cd.analyse.Execute(m, "mAu"));
			// The trace noise is 0.01 peak to peak. Both parallel lines have the same slope, and
			// the result is their gap formatted by sigvalue.
			Assert.InRange(float.Parse(m.result.Split(' ')[0]), 0.008, 0.013);
			var l = cd.analyse.parallelENs;
			Assert.Equal(l[1].Y - l[0].Y, l[3].Y - l[2].Y, 4);
			Assert.Equal(m.result, analyse.sigvalue(l[0].Y - l[2].Y, "mAu"));

			m = mc(ManualStyle.Drift, 0.1f, 0.9f);
			Assert.True(cd.analyse.Execute(m, "mAu"));
			Assert.EndsWith(" mAu/hr", m.result);
			// A rise of 0.05 per minute is 3 per hour.
			Assert.InRange(float.Parse(m.result.Split(' ')[0]), 2.5, 3.5);
			Assert.NotNull(cd.analyse.parallelEDs);
		}

		[Fact]
		public void Failures()
		{
			var t = UiTexts.Messages;
			var cd = Trace.Sample();
			var cases = new object[][] {
				new object[] {ManualStyle.Delete, 4.5f, 5.0f, t.NoPeak},
				new object[] {ManualStyle.AddPosi, 3.8f, 4.2f, t.HasPeak},
				new object[] {ManualStyle.TgntTail, 2.0f, 0f, t.NoMainPeak},
				new object[] {ManualStyle.SinglePeak, 5.9f, 7.6f, t.NegPeak},
				new object[] {ManualStyle.SinglePeak, 1.9f, 2.1f, t.TryField},
				new object[] {ManualStyle.Noise, 0.1f, 20f, t.CrossBorder},
				new object[] {ManualStyle.MoveV, 7.4f, 0f, t.Outside},
				new object[] {ManualStyle.Split, (cd.analyse.mpeaks[0].start.n + 1) / 600f, 0f, t.TooClose},
				new object[] {ManualStyle.Noise, 0.1f, 0.1f, t.NotEnoughField}};
			foreach(var c in cases)
			{
				var m = mc((ManualStyle)c[0], (float)c[1], (float)c[2]);
				Assert.False(cd.analyse.Execute(m, "mAu"));
				Assert.Equal(c[3], m.result);
			}

			// 陡升基线上的一个峰: 负峰建不成, 后水平线高过峰顶
			cd = new ChromatogramData();
			// 120 points at 60 per minute, on a baseline rising 10 per minute, with a peak of
			// height 3 at 1 min.
			for(int i=0; i<120; i++)
				cd.ordinate_values.Add((float)(10 * i / 60.0 + Trace.g(i / 60.0, 1, 3, 0.1)));
			cd.analyse.Freq60 = 60;
			cd.analyse.Analysis(null, cd.ordinate_values, true);
			var f = mc(ManualStyle.AddNeg, 0.9f, 1.1f);
			Assert.False(cd.analyse.Execute(f, "mAu"));
			Assert.Equal(t.PeakFail, f.result);
			// A peak is added first so that BackH has one to work on; its horizontal line then
			// rises above the apex.
			run(cd, ManualStyle.AddPosi, 0.5f, 1.5f);
			f = mc(ManualStyle.BackH, 0.5f, 1.5f);
			Assert.False(cd.analyse.Execute(f, "mAu"));
			Assert.Equal(t.HorzFail, f.result);
		}
	}
}
