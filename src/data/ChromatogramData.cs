/*
 * Holds one opened chromatogram with its traces, its analyse, its compound list and its
 * calculation settings, and runs the processing chain over them. Analysis smooths the background
 * and detects peaks. Manual_Execute records noise and drift and then replays the manual commands
 * on peaks rebuilt from the detected set. PrepareRltPeaks picks the report rows, Calculate fills
 * amounts and widths, and Make fills percentages and group totals. Each step reads what the one
 * before left in analyse.mpeaks and RltPeaks, so they must run in that order.
 */
using System;
using System.Collections.Generic;
using U2000.analysis;

namespace U2000.data
{
	public class ChromatogramData
	{
		public string fullname;    // 完整文件名
		public string path;        // 物理路径
		public string fName;       // 物理文件名
		public string name;        // 文件名

		public string ext = "";         // 扩展名

		public int state = 0;           // 打开状态   0 正常打开， 1 打开有错， 2 正常打开但无法分析， 3 用户强制取消

		public string detector_unit = "mAu";    // 检测器单位

		public Background background;   // 背景
		public List<float> ordinate_values = new List<float>();   // 纵坐标

		public string sNoiseDrift {get;private set;}
		public float Noise {get;set;} = 0;
		public float Drift {get;set;} = 0;

		public analyse analyse = new analyse();
		public calibrate.Cmpds cmpds = new calibrate.Cmpds();
		public calibrate.Calcu calcu = new calibrate.Calcu();

		/// <summary>
		/// Loads parameters through the overridable ParasFromMethod first, and always asks for a
		/// full analysis rather than smoothing only.
		/// </summary>
		public bool Analysis(bool init, bool finish) 
		{
			ParasFromMethod();
			return analysis(init, false, finish);
		}

		public virtual void ParasFromMethod()	// 从方法中获取分析参数
		{}

		/// <summary>
		/// A failed analyse.Init drops the run to smoothing only. OpenFileFinish runs only after a
		/// full analysis with finish set. Always returns true.
		/// </summary>
		protected bool analysis(bool init, bool only_smooth, bool finish)
		{
			// 平滑
			if(init)
			{
				if(background != null)
				{
					List<float> smooth = background.smooth;
					smooth.Clear();
					float value = 0;
					List<float> o_values = background.ordinate_values;
					// Moving average over Argument.filter points: value holds the sum of the
					// window ending at i. With filter 3, point 5 becomes (o3+o4+o5)/3, and the
					// first 3 points are copied unchanged.
					for(int i=0; i<o_values.Count; i++)
					{
						// Every 10000 points the sum is rebuilt from the preceding filter values,
						// so rounding from repeated adds and subtracts cannot build up over a long
						// trace.
						if((i % 10000) == 0)
						{
							value = 0;
							for(int j=1; j <= Argument.filter; j++)
							if(i-j >= 0)
								value += o_values[i-j];
						}
						value += o_values[i];

						if(i < Argument.filter)
							smooth.Add(o_values[i]);
						else
						{
							value -= o_values[i-Argument.filter];
							smooth.Add(value / Argument.filter);
						}
					}
				}

				if(!analyse.Init(only_smooth))
					only_smooth = true;
			}

			analyse.Analysis(background, ordinate_values, only_smooth);
			if(!only_smooth && finish)
				analyse.OpenFileFinish(true);
			return true;
		}

		/// <summary>
		/// Linear scan by absolute distance to pkv.X. Strict less-than keeps the earlier peak on a
		/// tie, and the result is null when there are no peaks.
		/// </summary>
		public peak FindNearest(float retain_time)	// 寻找时间最近的峰
		{
			float min = float.MaxValue;
			peak ret = null;

			for(int i=0; i<analyse.mpeaks.Count; i++)
			{
				var peak = analyse.mpeaks[i];
				float v = Math.Abs(retain_time - peak.pkv.X);
				if(v < min)
				{
					min = v;
					ret = peak;
				}
			}
			return ret;
		}

		/// <summary>
		/// Each pass rebuilds mpeaks from jpeaks and replays every command on that fresh set. A
		/// failing command is removed and the pass restarts, so the remaining commands run again
		/// without its effects.
		/// </summary>
		public virtual void Manual_Execute()	// 手动积分
		{
			sNoiseDrift = GetNoiseDrift();

			for(;;)
			{
				analyse.mpeaks_from_jpeaks();

				List<ManuCommand> mcs = analyse.Integral.mcs;
				if(mcs.Count == 0)
					return;

				int i;

				// Without GlobalState.General only Group commands are allowed: the first other
				// command gets the NoLock result and nothing executes.
				if(!GlobalState.General)
				{
					i = 0;
					while(i < mcs.Count)
					{
						if(!(mcs[i].style == ManualStyle.Group))
						{
							mcs[i].result = UiTexts.Messages.NoLock;
							break;
						}
						++i;
					}
				}
				else
				{
					if(GlobalState.General)
					{
						if(!GlobalState.ETWriteFreq60(analyse.Freq60))
							return;
					}

					analyse.groups.Clear();
					analyse.parallelENs = analyse.parallelEDs = null;
					bool removed = false;
					i = 0;
					while(i < mcs.Count)
					{
						if(!analyse.Execute(mcs[i], detector_unit))
						{
							mcs.RemoveAt(i);
							removed = true;
							break;
						}
						++i;
					}
					if(removed)
						continue;

					// Labels each peak with every group that holds it: a peak in groups A and B
					// gets "{A,B}", and a peak in no group gets an empty string.
					i = 0;
					while(i < analyse.mpeaks.Count)
					{
						var peak = analyse.mpeaks[i];
						string groupName = "";
						int j = 0;
						while(j < analyse.groups.Count)
						{
							var group = analyse.groups[j];
							if(group.peaks.IndexOf(peak) >= 0)
								groupName += group.name + ",";
							++j;
						}
						if(groupName.EndsWith(","))
							groupName = groupName.Remove(groupName.Length - 1);
						if(!String.IsNullOrEmpty(groupName))
							groupName = "{" + groupName + "}";
						peak.GroupName = groupName;
						++i;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Returns empty on an open error or with no window, only the noise part when there is no
		/// baseline dot, and "?" if anything throws.
		/// </summary>
		private string GetNoiseDrift()
		{
			if(state == 1)
				return "";

			try
			{
				Window w = analyse.window;
				if(w == null) return "";

				string ret = UiTexts.Messages.Noise + ": ";
				Noise = w.Noise;
				ret += analyse.sigvalue(Noise, detector_unit);

				ret += ",  " + UiTexts.Messages.Drift + ": ";
				if(w.BaseDot == null)
					return ret;
				Drift = w.BaseDot.value - w.BaseDot0.value;
				// The value change over the point span is scaled through analyse.Freq60 and 60 so
				// the drift reads per hour, matching the "/hr" suffix.
				Drift /= (w.BaseDot.n - w.BaseDot0.n) / analyse.Freq60 / 60f;	// mAu/hr
				ret += analyse.sigvalue(Drift, detector_unit) + "/hr";
				return ret;
			}
			catch
			{
				return "?";
			}
		}

		// 计算
		public List<peak> RltPeaks = new List<peak>();	// 计算 hide_internal 生成的峰
		/// <summary>
		/// Style 0 lists every peak, style 2 lists one row per compound (adding a new peak at the
		/// compound's retention time when none matches), and other styles list identified peaks
		/// only. HideInternal drops IsOtherISTD peaks in all styles.
		/// </summary>
		public virtual void PrepareRltPeaks ()	// 准备计算 hide_internal 的结果
		{
			for(int i=0; i<analyse.mpeaks.Count; i++)
			{
				var peak = analyse.mpeaks[i];
				peak.cmpd = cmpds.FindCompound(peak.pkv.X);
			}

			RltPeaks.Clear();
			if(calcu.ResultStyle != 2)
			for(int i=0; i<analyse.mpeaks.Count; i++)
			{
				var peak = analyse.mpeaks[i];
				if(calcu.HideInternal && peak.IsOtherISTD)
					continue;
				else if(calcu.ResultStyle == 0)
					RltPeaks.Add(peak);
				else if(peak.cmpd != null)
					RltPeaks.Add(peak);
			}

			if(calcu.ResultStyle == 2)
			{
				for(int i=0; i<cmpds.List.Count; i++)
				{
					var cmpd = cmpds.List[i];
					var peak = analyse.RetPeak(cmpd);
					if(peak == null)
					{
						peak = analyse.NewPeak(true);
						peak.cmpd = cmpd;
						peak.pkv.X = cmpd.PeakRT;
					}
					if(calcu.HideInternal && peak.IsOtherISTD) {}
					else
						RltPeaks.Add(peak);
				}
			}
		}

		/// <summary>
		/// Unidentified peaks take the UncalStyle response times UncalFactor: area -200 with
		/// SqrtArea and factor 2 gives about 28.3. A zero area under LnArea or LgArea gives
		/// negative infinity.
		/// </summary>
		public virtual void Calculate ()	// 计算
		{
			for(int i=0; i<analyse.mpeaks.Count; i++)
			{
				var peak = analyse.mpeaks[i];
				if(peak.cmpd != null)
					peak.CalcuAmount(cmpds.RespStyle, cmpds.AmtStyle);
				else
				{
					switch(calcu.UncalStyle)
					{
						case calibrate.RespStyle.Area:
							peak.amount = Math.Abs(peak.area);
							break;
						case calibrate.RespStyle.Height:
							peak.amount = Math.Abs(peak.height);
							break;
						case calibrate.RespStyle.SqrtArea:
							peak.amount = (float)Math.Sqrt(Math.Abs(peak.area));
							break;
						case calibrate.RespStyle.LnArea:
							peak.amount = (float)Math.Log(Math.Abs(peak.area));
							break;
						case calibrate.RespStyle.LgArea:
							peak.amount = (float)Math.Log10(Math.Abs(peak.area));
							break;
						default:
							throw new Exception("未知RespStyle");
					}
					peak.amount *= calcu.UncalFactor;
				}

				if(calcu.UseAmtScale)	// 使用浓度修正系数
					peak.amount *= calcu.AmtScaleF;

				peak.WidthStyle = calcu.WidthStyle;
				peak.Width0 = calcu.Width0;
				peak.Width1 = calcu.Width1;
				peak.WidthAndPerform(calcu.EfficiencyStyle, calcu.ResolutionStyle, calcu.UnretainT, calcu.ColumnL);
			}
		}

		/// <summary>
		/// Custom calculations stop being called after the first failure. Sums cover positive
		/// peaks, or all peaks when with_neg is set, and NaN amounts are skipped.
		/// </summary>
		public virtual void Make(bool with_neg)	// 统计
		{
			// 定性要求
			bool successful = true;
			for(int i=0; i<RltPeaks.Count; i++)
			if(successful)
				successful = RltPeaks[i].CalcuCus(calcu.CusCalcus);

			float heightSum = 0;
			float areaSum = 0;
			float amountSum = 0;
			for(int i=0; i<RltPeaks.Count; i++)
			{
				var peak = RltPeaks[i];
				if(peak.Positive || with_neg && !peak.Positive)
				{
					heightSum += Math.Abs(peak.height);
					areaSum += Math.Abs(peak.area);
					float amt = Math.Abs(peak.amount);
					if(!float.IsNaN(amt))
						amountSum += amt;
				}
			}

			// Areas 30 and 70 give 30% and 70%, and uncounted peaks get NaN. amountPer divides the
			// signed amount by the absolute sum.
			for(int i=0; i<RltPeaks.Count; i++)
			{
				var peak = RltPeaks[i];
				if(peak.Positive || with_neg && !peak.Positive)
				{
					peak.heightPer = Math.Abs(peak.height) * 100.0f / heightSum;
					peak.areaPer = Math.Abs(peak.area) * 100.0f / areaSum;
					peak.amountPer = peak.amount * 100.0f / amountSum;
				}
				else
				{
					peak.amountPer = peak.areaPer = peak.heightPer = float.NaN;
				}
			}

			for(int i=0; i<analyse.groups.Count; i++)
				analyse.groups[i].Calculate(RltPeaks.ToArray());
		}
	}
}
