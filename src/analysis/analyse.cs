/*
 * The peak finder of one chromatogram. Analysis smooths the signal less the background, measures
 * the noise window over the first minute and detects positive and negative peaks, each with a
 * straight baseline, into jpeaks. mpeaks is the working copy that the manual commands of Execute
 * edit and the report reads; Manual_Execute rebuilds it from jpeaks before each replay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using U2000.data;

namespace U2000.analysis
{
	/// <summary>
	/// Order of use: set Freq60, run Analysis to fill jpeaks, copy them into mpeaks with
	/// mpeaks_from_jpeaks, then replay Execute commands on mpeaks.
	/// </summary>
	public class analyse
	{
		public float Freq60 = 0;		// 每分钟点数, 第 i 点在 i / Freq60 分钟
		public List<float> smooth = new List<float>();	// 扣除背景并平滑的信号
		internal List<float> signal = new List<float>();	// 扣除背景的信号

		public List<peak> jpeaks = new List<peak>();	// 自动积分的峰
		public List<peak> mpeaks = new List<peak>();	// 手动积分后的峰
		public Window window;

		public Integral Integral = new Integral();
		public List<Group> groups = new List<Group>();
		public PointF[] parallelENs, parallelEDs;	// 噪音、漂移的两条平行线

		public bool Init(bool only_smooth)
		{
			if(!only_smooth)
			{
				jpeaks.Clear();
				mpeaks.Clear();
				window = null;
			}
			// Every point-to-minute conversion divides or multiplies by Freq60, so 0 or a negative
			// value means nothing can be analysed.
			return Freq60 > 0;
		}

		public void Analysis(Background background, List<float> ordinate_values, bool only_smooth)
		{
			// 与 ChromatogramData 平滑背景的方式相同: 前 filter 点照抄, 之后取最近 filter 点的平均
			int f = Argument.filter;
			double sum = 0;
			signal.Clear();
			smooth.Clear();
			// Running sum: after adding point i and dropping point i-f it holds exactly the last f
			// points, so with f = 5 smooth[5] is the mean of signal[1..5] and lags the raw trace
			// by about two points.
			for(int i=0; i<ordinate_values.Count; i++)
			{
				float v = ordinate_values[i];
				// A background shorter than the trace leaves the tail points unsubtracted.
				if(background != null && i < background.smooth.Count)
					v -= background.smooth[i];
				signal.Add(v);
				sum += v;
				if(i < f)
					smooth.Add(v);
				else
				{
					sum -= signal[i-f];
					smooth.Add((float)(sum / f));
				}
			}
			if(only_smooth)
				return;

			// 噪音窗口: 第一分钟
			int n = smooth.Count, m = Math.Min(n, (int)Freq60);
			window = new Window();
			if(m > 0)
				window.BaseDot0 = new Dot(0, smooth[0]);
			if(m >= 2)
			{
				window.BaseDot = new Dot(m-1, smooth[m-1]);
				float hi, lo;
				// Noise is the peak-to-peak spread of the raw signal around the line joining the
				// smoothed first and last window points; with fewer than 2 points it stays 0,
				// making thr 0.
				spread(signal, 0, m-1, 0, smooth[0], m-1, smooth[m-1], out hi, out lo);
				window.Noise = hi - lo;
			}

			jpeaks.Clear();
			// The same 3 x noise threshold drives both the run merging and the hysteresis in
			// detect.
			float thr = 3 * window.Noise;
			// 静点: 前后 filter 点内平滑信号的起伏不超过噪音; 非静点连成段, 段的首尾为静点
			List<int[]> runs = new List<int[]>();
			int run = -1;
			// A run opens on the last quiet point before the first busy one (or point 0) and
			// closes on the next quiet point or at the trace end, so its two ends can anchor a
			// baseline.
			for(int i=0; i<n; i++)
			{
				float hi = float.MinValue, lo = float.MaxValue;
				for(int j=Math.Max(0, i-f); j<=Math.Min(n-1, i+f); j++)
				{
					hi = Math.Max(hi, smooth[j]);
					lo = Math.Min(lo, smooth[j]);
				}
				bool quiet = hi - lo <= window.Noise;
				if(!quiet && run < 0)
					run = Math.Max(i-1, 0);
				if((quiet || i == n-1) && run >= 0)
				{
					runs.Add(new int[] {run, i});
					run = -1;
				}
			}
			// 两段之间的静点偏离两段共同的基线 (如宽峰的峰顶) 时, 两段合并
			for(int k=0; k+1<runs.Count; )
			{
				int a = runs[k][0], b = runs[k+1][1];
				float hi, lo;
				spread(smooth, runs[k][1], runs[k+1][0], a, smooth[a], b, smooth[b], out hi, out lo);
				if(hi > thr || -lo > thr)
				{
					runs[k][1] = b;
					runs.RemoveAt(k+1);
				}
				else
					k++;
			}
			for(int k=0; k<runs.Count; k++)
				detect(runs[k][0], runs[k][1], thr);
			// Later code relies on apex-time order: MoveV looks at neighbours and WidthAndPerform
			// takes the previous peak by index.
			jpeaks.Sort(bytime);
		}

		// 一段内的峰共用一条基线: 以 thr 为回差找出交替的极值, 高出基线 thr 的极大为正峰, 低于 -thr 的
		// 极小为负峰; 同号相邻的峰在峰谷垂直分割, 异号的在基线交点分割
		void detect(int s, int e, float thr)
		{
			// d is the smoothed signal less the chord between the run's ends, so d[0] and d[last]
			// are 0.
			float[] d = new float[e-s+1];
			for(int i=s; i<=e; i++)
				d[i-s] = smooth[i] - line(s, smooth[s], e, smooth[e], i);

			List<int> tops = new List<int>();
			int cand = 0, dir = 0;
			// dir stays 0 until |d| first exceeds thr; then cand follows the running extreme, and
			// once d retreats more than thr from it the extreme is kept as a top and the search
			// flips sign. With thr 0.03, a rise to 1.0 at i = 50 is recorded only when d drops
			// below 0.97.
			for(int i=1; i<d.Length; i++)
			{
				if(dir == 0)
				{
					if(Math.Abs(d[i]) > thr)
					{
						dir = Math.Sign(d[i]);
						cand = i;
					}
				}
				else if(dir * (d[i] - d[cand]) > 0)
					cand = i;
				else if(dir * (d[cand] - d[i]) > thr)
				{
					if(dir * d[cand] > thr)
						tops.Add(cand);
					dir = -dir;
					cand = i;
				}
			}
			// The extreme still being followed at the run's end is kept under the same rule.
			if(dir * d[cand] > thr)
				tops.Add(cand);

			// start and end are offsets within the run; each peak begins where the previous one
			// ended, so neighbours share a boundary point and the last peak ends at the run's end.
			int start = 0;
			for(int k=0; k<tops.Count; k++)
			{
				bool positive = d[tops[k]] > 0;
				int end = d.Length - 1;
				if(k+1 < tops.Count)
				{
					int a = tops[k], b = tops[k+1];
					end = a;
					// Same sign: cut at the deepest valley between the two tops; opposite sign:
					// cut at the first point after top a where d reaches the other side or zero,
					// which must happen by top b.
					if(positive == d[b] > 0)
					{
						for(int i=a; i<=b; i++)		// 峰谷
						if(positive ? d[i] < d[end] : d[i] > d[end])
							end = i;
					}
					else
						while(d[end] > 0 == positive)	// 过基线处
							end++;
				}
				peak p = NewPeak(positive);
				// Boundary values lie on the run's chord, not on the signal, so every peak of a
				// run shares one straight baseline.
				p.start = new Dot(s + start, line(s, smooth[s], e, smooth[e], s + start));
				p.end = new Dot(s + end, line(s, smooth[s], e, smooth[e], s + end));
				p.measure();
				jpeaks.Add(p);
				start = end;
			}
		}

		public void OpenFileFinish(bool finish)
		{
			// mpeaks is rebuilt only when finish is true; otherwise it is left as it is.
			if(finish)
				mpeaks_from_jpeaks();
		}

		public void mpeaks_from_jpeaks()
		{
			// Copies are used so commands replayed on mpeaks leave jpeaks intact for the next
			// rebuild.
			mpeaks.Clear();
			for(int i=0; i<jpeaks.Count; i++)
				mpeaks.Add(jpeaks[i].copy());
		}

		public static string sigvalue(float value, string unit)	// 四位有效数字
		{
			// G4 keeps four significant digits: 0.0123456 with unit mAu gives "0.01235 mAu".
			return value.ToString("G4") + " " + unit;
		}

		public peak RetPeak(calibrate.Cmpd cmpd)	// 定性为该组分的峰
		{
			// Returns the first peak assigned to cmpd, or null if none is.
			return mpeaks.Find(p => p.cmpd == cmpd);
		}

		public peak NewPeak(bool positive)
		{
			return new peak { owner = this, Positive = positive };
		}

		// 手动积分命令, 失败时 mc.result 为原因
		public bool Execute(ManuCommand mc, string unit)
		{
			txtU2000 txt = UiTexts.Messages;
			ManualStyle s = mc.style;
			mc.result = "";
			// Minutes become point indexes: t0 = 2.5 at Freq60 600 gives 1500.
			int i0 = (int)Math.Round(mc.t0 * Freq60), i1 = (int)Math.Round(mc.t1 * Freq60);
			// These commands use only t0, so t1 is not range-checked for them.
			bool at = s == ManualStyle.Split || s == ManualStyle.MoveV || s == ManualStyle.TgntHead || s == ManualStyle.TgntTail;
			if(i0 < 0 || i0 >= signal.Count || !at && (i1 < 0 || i1 >= signal.Count))
				return fail(mc, txt.CrossBorder);
			// 添加峰、基线保持、噪音和漂移至少要 3 点
			if((s <= ManualStyle.AddNeg || s == ManualStyle.HoldBase || s >= ManualStyle.Noise) && i1 - i0 < 2)
				return fail(mc, txt.NotEnoughField);

			// ps matches by apex time in minutes, both ends inclusive; pk needs i0 strictly inside
			// the peak's index range.
			List<peak> ps = mpeaks.FindAll(p => p.pkv.X >= mc.t0 && p.pkv.X <= mc.t1);	// 峰顶在范围内的峰
			peak pk = mpeaks.FindLast(p => p.start.n < i0 && i0 < p.end.n);	// 含 t0 的峰
			// 删除至组 (除点命令) 作用于 ps, 分割和切线作用于 pk
			if(at ? pk == null && s != ManualStyle.MoveV : ps.Count == 0 && s > ManualStyle.AddNeg && s < ManualStyle.Noise)
				return fail(mc, txt.NoPeak);

			switch(s)
			{
				case ManualStyle.AddPosi:
				case ManualStyle.AddNeg:
				{
					// Peaks that only touch the new range at an end point do not count as
					// overlapping.
					if(mpeaks.Exists(q => q.start.n < i1 && q.end.n > i0))
						return fail(mc, txt.HasPeak);
					peak p = NewPeak(s == ManualStyle.AddPosi);
					// An added peak's baseline goes through the raw signal at both ends.
					p.start = new Dot(i0, signal[i0]);
					p.end = new Dot(i1, signal[i1]);
					p.measure();
					// valid fails when the apex is not on the peak's side, e.g. AddPosi over a
					// dip.
					if(!p.valid)
						return fail(mc, txt.PeakFail);
					mpeaks.Add(p);
					break;
				}
				case ManualStyle.Delete:
					mpeaks.RemoveAll(ps.Contains);
					break;
				case ManualStyle.Split:
				{
					// Both halves need a span of at least 2 points: a peak over 100..200 cannot be
					// split at 101.
					if(i0 - pk.start.n < 2 || pk.end.n - i0 < 2)
						return fail(mc, txt.TooClose);
					peak p = pk.copy();
					// The split point takes pk's current baseline value before pk.end changes, so
					// both halves keep the same straight line.
					pk.end = new Dot(i0, pk.basev(i0));
					p.start = new Dot(i0, pk.end.value);
					pk.measure();
					p.measure();
					mpeaks.Add(p);
					break;
				}
				case ManualStyle.MoveV:
				{
					// 离 t0 最近的相接两峰的分割点
					peak a = null, b = null;
					for(int i=0; i+1<mpeaks.Count; i++)
					if(mpeaks[i].end.n == mpeaks[i+1].start.n && (a == null || Math.Abs(mpeaks[i].end.n - i0) < Math.Abs(a.end.n - i0)))
					{
						a = mpeaks[i];
						b = mpeaks[i+1];
					}
					if(a == null)
						return fail(mc, txt.NoPeak);
					if(mc.t0 <= a.pkv.X || mc.t0 >= b.pkv.X)
						return fail(mc, txt.Outside);
					// The new boundary value lies on the line from a's start to b's end, giving
					// both peaks one common baseline.
					float v = line(a.start.n, a.start.value, b.end.n, b.end.value, i0);
					a.end = new Dot(i0, v);
					b.start = new Dot(i0, v);
					a.measure();
					b.measure();
					break;
				}
				case ManualStyle.SinglePeak:
				{
					if(ps.Count < 2)
						return fail(mc, txt.TryField);
					if(ps.Exists(q => q.Positive != ps[0].Positive))
						return fail(mc, txt.NegPeak);
					peak last = ps[ps.Count-1];
					// The first peak is stretched to the last one's end, keeping its own start,
					// and the others are removed.
					ps[0].end = new Dot(last.end.n, last.end.value);
					ps[0].measure();
					ps.RemoveAt(0);
					mpeaks.RemoveAll(ps.Contains);
					break;
				}
				case ManualStyle.HoldBase:
					for(int i=0; i<ps.Count; i++)
					{
						peak p = ps[i];
						// Each peak keeps its start and end indexes, but its baseline values move
						// onto the line through the raw signal at i0 and i1, extended beyond them
						// where needed.
						p.start = new Dot(p.start.n, line(i0, signal[i0], i1, signal[i1], p.start.n));
						p.end = new Dot(p.end.n, line(i0, signal[i0], i1, signal[i1], p.end.n));
						p.measure();
					}
					break;
				case ManualStyle.TgntHead:
				case ManualStyle.TgntTail:
				{
					// pk 骑在主峰的前沿或拖尾上, 由信号上的峰谷到基线的直线切出, 主峰得到其余部分
					bool tail = s == ManualStyle.TgntTail;
					// main is the peak touching pk on the side facing away from the tangent: for a
					// tail rider, main ends where pk starts.
					peak main = mpeaks.Find(q => tail ? q.end.n == pk.start.n : q.start.n == pk.end.n);
					if(main == null)
						return fail(mc, txt.NoMainPeak);
					if(!main.Positive || !pk.Positive)
						return fail(mc, txt.NegPeak);
					if(tail)
					{
						// pk's inner end is moved onto the raw signal at the valley, and main is
						// stretched over pk's span; pk's area is then taken out of main's.
						pk.start = new Dot(pk.start.n, signal[pk.start.n]);
						main.end = new Dot(pk.end.n, pk.end.value);
					}
					else
					{
						pk.end = new Dot(pk.end.n, signal[pk.end.n]);
						main.start = new Dot(pk.start.n, pk.start.value);
					}
					pk.measure();
					main.measure();
					main.area -= pk.area;
					break;
				}
				case ManualStyle.ForwH:
				case ManualStyle.BackH:
					for(int i=0; i<ps.Count; i++)
					{
						peak p = ps[i];
						if(s == ManualStyle.ForwH)
							p.end = new Dot(p.end.n, p.start.value);
						else
							p.start = new Dot(p.start.n, p.end.value);
						p.measure();
						if(!p.valid)
							return fail(mc, txt.HorzFail);
					}
					break;
				case ManualStyle.Group:
					// The group holds the ps list itself, not a copy.
					groups.Add(new Group { name = mc.name, peaks = ps });
					break;
				case ManualStyle.Noise:
				case ManualStyle.Drift:
				{
					// 最小二乘直线, 及过最远两点的平行线
					double sx = 0, sy = 0, sxx = 0, sxy = 0, c = i1 - i0 + 1;
					for(int i=i0; i<=i1; i++)
					{
						sx += i - i0;
						sy += signal[i];
						sxx += (i - i0) * (i - i0);
						sxy += (i - i0) * signal[i];
					}
					double k = (c * sxy - sx * sy) / (c * sxx - sx * sx);
					float v0 = (float)((sy - k * sx) / c), v1 = (float)(v0 + k * (i1 - i0)), hi, lo;
					spread(signal, i0, i1, i0, v0, i1, v1, out hi, out lo);
					// hi and lo are the largest deviations above and below the fit; the two
					// parallel lines are the fit shifted by those amounts, drawn from t0 to t1.
					PointF[] lines = {new PointF(mc.t0, v0 + hi), new PointF(mc.t1, v1 + hi), new PointF(mc.t0, v0 + lo), new PointF(mc.t1, v1 + lo)};
					if(s == ManualStyle.Noise)
					{
						parallelENs = lines;
						mc.result = sigvalue(hi - lo, unit);
					}
					else
					{
						parallelEDs = lines;
						// Slope per point x points per minute x 60 gives change per hour: k =
						// 0.0001 at Freq60 600 gives 3.6/hr.
						mc.result = sigvalue((float)(k * Freq60 * 60), unit) + "/hr";
					}
					break;
				}
			}
			// Add and Split append at the end, so the list is put back in apex-time order.
			mpeaks.Sort(bytime);
			return true;
		}

		static bool fail(ManuCommand mc, string result)
		{
			mc.result = result;
			return false;
		}

		static int bytime(peak a, peak b)
		{
			return a.pkv.X.CompareTo(b.pkv.X);
		}

		internal static float line(int a, float va, int b, float vb, int i)	// 过 (a,va) (b,vb) 的直线在 i 点的值
		{
			// When b equals a, va is returned so there is no division by zero; line(0, 1, 10, 3,
			// 5) gives 2.
			return b == a ? va : va + (vb - va) * (i - a) / (b - a);
		}

		// y 在 c..d 上相对直线 (a,va)-(b,vb) 的最大、最小偏差
		static void spread(List<float> y, int c, int d, int a, float va, int b, float vb, out float hi, out float lo)
		{
			// If c > d the loop does not run, and hi and lo keep these sentinel values.
			hi = float.MinValue;
			lo = float.MaxValue;
			for(int i=c; i<=d; i++)
			{
				float v = y[i] - line(a, va, b, vb, i);
				hi = Math.Max(hi, v);
				lo = Math.Min(lo, v);
			}
		}
	}
}
