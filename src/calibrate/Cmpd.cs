/*
 * One calibrated compound: its retention times, its levels (one record per standard) and its
 * curve. Init turns each level into a point (response, amount) by the table's styles, Fill_FuncPts
 * keeps the valid points and CurveFunc fits them. Only the records are stored; responses, points
 * and coefficients are derived again after Read.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

namespace U2000.calibrate
{
	public class Cmpd : IComparable<Cmpd>
	{
		public Cmpds owner;
		public string name = "";
		public List<float> pkRTs = new List<float>();
		public float window = 0.1f;
		public Levels levels = new Levels();
		public Cmpd istd;
		public int istd_no = -1;	// 读入时的内标序号, 由 Cmpds.Read 解析
		public CurveFunc func = new CurveFunc();

		public Cmpd(Cmpds owner)
		{
			this.owner = owner;
		}

		public float PeakRT
		{
			get
			{
				float sum = 0;
				for(int i=0; i<pkRTs.Count; i++)
					sum += pkRTs[i];
				return sum / pkRTs.Count;
			}
		}

		public int No { get { return owner.List.IndexOf(this); } }
		public int IstdNo { get { return istd != null ? istd.No : -1; } }

		public bool Contains(float rt)
		{
			return Math.Abs(rt - PeakRT) <= window;
		}

		public int CompareTo(Cmpd cmpd)
		{
			return PeakRT.CompareTo(cmpd.PeakRT);
		}

		// 响应值, 与 ChromatogramData.Calculate 的 UncalStyle 相同
		internal static float resp(RespStyle style, float area, float height)
		{
			switch(style)
			{
				case RespStyle.Height:
					return Math.Abs(height);
				case RespStyle.SqrtArea:
					return (float)Math.Sqrt(Math.Abs(area));
				case RespStyle.LnArea:
					return (float)Math.Log(Math.Abs(area));
				case RespStyle.LgArea:
					return (float)Math.Log10(Math.Abs(area));
			}
			return Math.Abs(area);
		}

		// 曲线
		public void Init(RespStyle rs, AmtStyle ams)
		{
			for(int i=0; i<levels.Count; i++)
			{
				Level l = levels[i];
				l.Response = resp(rs, l.area, l.height);
				float a = l.Amount;
				if(ams == AmtStyle.LnOrigin)
					a = (float)Math.Log(a);
				else if(ams == AmtStyle.LgOrigin)
					a = (float)Math.Log10(a);
				l.FuncPt = new FuncPt { responseF = l.Response, amountF = a };
			}
			func.points.Clear();
			func.coefs = null;
			func.legend = "";
			func.r2 = float.NaN;
		}

		/// <summary>
		/// Free needs 1 point, PtToPt and Linear 2, Quadratic 3, Cubic 4. Pass lowers the polynomials
		/// by one (no constant); PtToPt then joins the origin as With does, Free passes it anyway.
		/// </summary>
		public bool Fill_FuncPts()
		{
			var pts = func.points;
			pts.Clear();
			for(int i=0; i<levels.Count; i++)
			if(levels[i].FuncPt.IsValid)
				pts.Add(new PointF(levels[i].FuncPt.responseF, levels[i].FuncPt.amountF));
			if(func.ori == OriStyle.With || func.ori == OriStyle.Pass && func.fit == CurveFit.PtToPt)
				pts.Add(new PointF(0, 0));
			pts.Sort((p, q) => p.X.CompareTo(q.X));

			int need = new int[] {1, 2, 2, 3, 4}[(int)func.fit];
			if(func.ori == OriStyle.Pass && func.fit >= CurveFit.Linear)
				need--;
			return pts.Count >= need;
		}

		public void CalcuDisLg()
		{
			var c = func.coefs;
			func.legend = "";
			if(c == null || c.Length == 0)
				return;
			string s = "";
			int lo = func.fit == CurveFit.Free || func.ori == OriStyle.Pass ? 1 : 0;
			for(int k=c.Length-1; k>=lo; k--)
				s += (c[k] < 0 ? " - " : " + ") + Math.Abs(c[k]).ToString("G4") + (k > 1 ? "x^" + k : k == 1 ? "x" : "");
			func.legend = "y = " + (c[c.Length-1] < 0 ? "-" : "") + s.Substring(3);
		}

		// 决定系数
		public void FinalProc()
		{
			func.r2 = float.NaN;
			if(func.coefs == null)
				return;
			var pts = func.points;
			double my = 0, res = 0, tot = 0;
			for(int i=0; i<pts.Count; i++)
				my += pts[i].Y / pts.Count;
			for(int i=0; i<pts.Count; i++)
			{
				res += Math.Pow(pts[i].Y - func.Calcu(pts[i].X), 2);
				tot += Math.Pow(pts[i].Y - my, 2);
			}
			func.r2 = (float)(1 - res / tot);
		}

		// 继承: 比较和复制的都是 Write 存储的内容 (istd 由 Cmpds.From 重建, 曲线由 CalculateFunc 重算)
		byte[] bytes()
		{
			var ms = new MemoryStream();
			Write(new BinaryWriter(ms));
			return ms.ToArray();
		}

		public bool Identical(Cmpd cmpd)
		{
			return System.Linq.Enumerable.SequenceEqual(bytes(), cmpd.bytes());
		}

		public void From(Cmpd cmpd)
		{
			Read(new BinaryReader(new MemoryStream(cmpd.bytes())));
		}

		// 读写
		public void Read(BinaryReader br)
		{
			int w = br.ReadInt32();
			switch(w)
			{
				case 0:
				{
					name = br.ReadString();
					window = br.ReadSingle();
					pkRTs.Clear();
					int n = br.ReadInt32();
					for(int i=0; i<n; i++)
						pkRTs.Add(br.ReadSingle());
					levels.Clear();
					n = br.ReadInt32();
					for(int i=0; i<n; i++)
					{
						levels.AddRec(br.ReadString(), br.ReadString(), br.ReadSingle(), br.ReadSingle());
						levels[i].Amount = br.ReadSingle();
					}
					istd_no = br.ReadInt32();
					func.fit = en<CurveFit>(br.ReadString());
					func.ori = en<OriStyle>(br.ReadString());
					break;
				}
			}
		}

		// 按名读枚举, 未知名取第一个
		static T en<T>(string s)
		{
			int index = Array.IndexOf(Enum.GetNames(typeof(T)), s);
			return (T)Enum.GetValues(typeof(T)).GetValue(index >= 0 ? index : 0);
		}

		public void Write(BinaryWriter bw)
		{
			bw.Write(0);
			bw.Write(name);
			bw.Write(window);
			bw.Write(pkRTs.Count);
			for(int i=0; i<pkRTs.Count; i++)
				bw.Write(pkRTs[i]);
			bw.Write(levels.Count);
			for(int i=0; i<levels.Count; i++)
			{
				Level l = levels[i];
				bw.Write(l.file);
				bw.Write(l.unit);
				bw.Write(l.area);
				bw.Write(l.height);
				bw.Write(l.Amount);
			}
			bw.Write(IstdNo);
			bw.Write(func.fit.ToString());
			bw.Write(func.ori.ToString());
		}
	}

	public class Level
	{
		public string file = "";
		public string unit = "";
		public float area;
		public float height;
		public float Amount;	// 用户输入的含量
		public float Response;
		public FuncPt FuncPt = new FuncPt();
	}

	public class Levels : List<Level>
	{
		public void AddRec(string file, string unit, float area, float height)
		{
			Add(new Level { file = file, unit = unit, area = area, height = height });
		}
	}

	public class FuncPt
	{
		public float responseF;
		public float amountF;

		public bool IsValid
		{
			get { return ok(responseF) && ok(amountF); }
		}

		static bool ok(float v)
		{
			return v != 0 && !float.IsNaN(v) && !float.IsInfinity(v);
		}
	}

	public class CurveFunc
	{
		public CurveFit fit = CurveFit.Free;
		public OriStyle ori = OriStyle.Ignore;
		public List<PointF> points = new List<PointF>();
		public double[] coefs;		// 多项式系数, 低次在前; 折线为空数组
		public string legend = "";
		public float r2 = float.NaN;

		/// <summary>
		/// Free: y = mean(y/x) x. PtToPt: no coefficients. Linear, Quadratic, Cubic: least squares
		/// through the normal equations, without the constant under Pass; x is scaled to |x| <= 1
		/// first so the cubic stays well conditioned, and a scaled coefficient below 1e-12 of the
		/// largest |y| is rounding noise, kept as 0.
		/// </summary>
		public void Calcu_coefs()
		{
			int n = points.Count;
			if(fit == CurveFit.PtToPt)
			{
				coefs = new double[0];
				return;
			}
			if(fit == CurveFit.Free)
			{
				double sum = 0;
				int m = 0;
				for(int i=0; i<n; i++)
				if(points[i].X != 0)
				{
					sum += points[i].Y / points[i].X;
					m++;
				}
				coefs = new double[] {0, sum / m};
				return;
			}

			int deg = (int)fit - 1, lo = ori == OriStyle.Pass ? 1 : 0, u = deg - lo + 1;
			double s = 0, ym = 0;
			for(int i=0; i<n; i++)
			{
				s = Math.Max(s, Math.Abs(points[i].X));
				ym = Math.Max(ym, Math.Abs(points[i].Y));
			}
			// 正规方程 a | b
			double[,] a = new double[u, u + 1];
			for(int i=0; i<n; i++)
			{
				double x = points[i].X / s;
				for(int j=0; j<u; j++)
				{
					for(int k=0; k<u; k++)
						a[j, k] += Math.Pow(x, lo + j + lo + k);
					a[j, u] += points[i].Y * Math.Pow(x, lo + j);
				}
			}
			// 高斯消元, 列主元
			for(int j=0; j<u; j++)
			{
				int p = j;
				for(int r=j+1; r<u; r++)
					if(Math.Abs(a[r, j]) > Math.Abs(a[p, j]))
						p = r;
				for(int k=0; k<=u; k++)
				{
					double t = a[j, k]; a[j, k] = a[p, k]; a[p, k] = t;
				}
				for(int r=0; r<u; r++)
				if(r != j)
				{
					double f = a[r, j] / a[j, j];
					for(int k=j; k<=u; k++)
						a[r, k] -= f * a[j, k];
				}
			}
			coefs = new double[deg + 1];
			for(int j=0; j<u; j++)
			{
				double c = a[j, u] / a[j, j];
				if(Math.Abs(c) > 1e-12 * ym)	// 舍入噪声记为 0
					coefs[lo + j] = c / Math.Pow(s, lo + j);
			}
		}

		public float Calcu(float x)
		{
			if(coefs == null)
				return float.NaN;
			if(coefs.Length == 0)	// 折线, 两端延长
			{
				int i = 1;
				while(i < points.Count - 1 && x > points[i].X)
					i++;
				PointF p = points[i - 1], q = points[i];
				return p.Y + (q.Y - p.Y) * (x - p.X) / (q.X - p.X);
			}
			double y = 0;
			for(int k=coefs.Length-1; k>=0; k--)
				y = y * x + coefs[k];
			return (float)y;
		}
	}
}
