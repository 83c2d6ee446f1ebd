/*
 * Keeps the calibrated compounds in a sorted list, together with the response and amount styles
 * they share. AddStand matches a standard's peaks to compounds through FindCompound and records a
 * calibration level for each match. CalculateFunc rebuilds every curve, dividing each compound's
 * levels by its internal standard's matching levels before fitting. Read loads the list, resolves
 * internal-standard links by index and then always recalculates. Write stores the list in the same
 * tagged layout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace U2000.calibrate
{
	public class Cmpds
	{
		public RespStyle RespStyle = RespStyle.Area;
		public AmtStyle AmtStyle = AmtStyle.Origin;
		public string AmtUnit = "mg/L";

		public List<Cmpd> List = new List<Cmpd>();

		// 外部使用
		public Cmpd AddCompound (float pkRT)
		{
			// 查找是否已存在
			for(int i=0; i<List.Count; i++)
				if(Math.Abs(List[i].PeakRT - pkRT) < 0.01f)
				return List[i];

			// A new retention time starts a compound; List.Sort reorders the list, so indices can
			// shift after each add.
			Cmpd cmpd = new Cmpd(this);
			cmpd.pkRTs.Add(pkRT);
			List.Add(cmpd);
			List.Sort();
			return cmpd;
		}

		public bool AddStand (data.ChromatogramData u20)
		{
			// This check also ensures that FindNearest below always returns a peak.
			if(u20.analyse.mpeaks.Count == 0)
			{
				GlobalState.MsgE(UiTexts.Messages.Calibrate, UiTexts.Messages.StandNoPeak);
				return false;
			}

			for(int i=0; i<u20.analyse.mpeaks.Count; i++)
				u20.analyse.mpeaks[i].calib = false;

			List<Cmpd> unmatch = new List<Cmpd>();
			// A compound is unmatched if its nearest peak is already claimed or maps back to a
			// different compound. If all compounds are unmatched the method fails; if only some
			// are, the user must confirm.
			for(int i=0; i<List.Count; i++)
			{
				var peak = u20.FindNearest(List[i].PeakRT);
				if(peak.calib)		// 此峰已被使用
				{
					unmatch.Add(List[i]);
					continue;
				}
				if(FindCompound(peak.pkv.X) != List[i])
				{
					unmatch.Add(List[i]);
					continue;
				}
				peak.calib = true;
			}

			if(unmatch.Count == List.Count)
			{
				GlobalState.MsgE(UiTexts.Messages.Calibrate, UiTexts.Messages.PeaksNoMatch);
				return false;
			}
			else if(unmatch.Count != 0)
			{
				string message = UiTexts.Messages.Compound + ": ";
				for(int i=0; i<unmatch.Count; i++)
					message += "\n    " + unmatch[i].name;
				message += "\n" + UiTexts.Messages.PeaksNotAll;
				if(GlobalState.MsgQ(UiTexts.Messages.Calibrate, message) != DialogResult.OK)
					return false;
			}

			for(int i=0; i<List.Count; i++)
			{
				var peak = u20.FindNearest(List[i].PeakRT);
				if(FindCompound(peak.pkv.X) != List[i])
				{
					continue;
				}
				List[i].pkRTs.Add(peak.pkv.X);
				List[i].levels.AddRec(Path.GetFileName(u20.fullname), u20.detector_unit, peak.area, peak.height);
			}
			return true;
		}

		/// <summary>
		/// Takes the compound nearest by retention time, keeping the first on a tie, and returns it
		/// only if its Contains accepts pkRT; an empty list gives null.
		/// </summary>
		public Cmpd FindCompound (float pkRT)
		{
			float min = float.MaxValue;
			int index = -1;
			for(int i=0; i<List.Count; i++)
			{
				var d = Math.Abs(pkRT - List[i].PeakRT);
				if(d >= min)
					continue;
				min = d;
				index = i;
			}
			if(index >= 0 && List[index].Contains(pkRT))
				return List[index];
			return null;
		}

		// 工具
		public void CalculateFunc()
		{
			if(!GlobalState.General)
				return;

			for(int i=0; i<List.Count; i++)
				List[i].Init(RespStyle, AmtStyle);

			// Each level is divided by the same-index level of the internal standard: response 500
			// over 250 gives 2. Levels without a valid partner are zeroed.
			for(int i=0; i<List.Count; i++)
			{
				var cmpd = List[i].istd;
				if(cmpd != null)
				for(int j=0; j<List[i].levels.Count; j++)
				{
					var level = List[i].levels[j];
					if(j < cmpd.levels.Count && cmpd.levels[j].FuncPt.IsValid)
					{
						var istdLevel = cmpd.levels[j];
						level.FuncPt.responseF /= istdLevel.Response;
						level.FuncPt.amountF /= istdLevel.Amount;
					}
					else
					{
						level.FuncPt.responseF = 0;
						level.FuncPt.amountF = 0;
					}
				}
			}

			// Fitting runs only after all the normalising is done, and only for compounds whose
			// Fill_FuncPts succeeds.
			for(int i=0; i<List.Count; i++)
			if(List[i].Fill_FuncPts())
				List[i].func.Calcu_coefs();

			for(int i=0; i<List.Count; i++)
			{
				List[i].CalcuDisLg();
				List[i].FinalProc();
			}
		}

		// 继承
		public bool Identical(Cmpds calib)
		{
			if(RespStyle != calib.RespStyle)
				return false;
			if(AmtStyle != calib.AmtStyle)
				return false;
			if(AmtUnit != calib.AmtUnit)
				return false;
			if(List.Count != calib.List.Count)
				return false;
			for(int i=0; i<List.Count; i++)
				if(!List[i].Identical(calib.List[i]))
				return false;
			return true;
		}

		public void From(Cmpds calib)
		{
			RespStyle = calib.RespStyle;
			AmtStyle = calib.AmtStyle;
			AmtUnit = calib.AmtUnit;

			List.Clear();
			for(int i=0; i<calib.List.Count; i++)
			{
				var cmpd = AddCompound(-1);
				cmpd.From(calib.List[i]);
			}
			List.Sort();

			// Internal-standard links are rebuilt through the source's No used as an index, so
			// they point into this list rather than the source's.
			for(int i=0; i<List.Count; i++)
			{
				int no = calib.List[i].istd != null ? calib.List[i].istd.No : -1;
				if(no >= 0)
					List[i].istd = List[no];
			}
		}

		// 读写
		public void Read(BinaryReader br)
		{
			int w = br.ReadInt32();
			switch(w)
			{
				case 0:
				{
					// Enums are stored by name, and an unknown name falls back to the first
					// member.
					int index = Array.IndexOf(Enum.GetNames(typeof(RespStyle)), br.ReadString());
					RespStyle = (RespStyle)(index >= 0 ? index : 0);
					index = Array.IndexOf(Enum.GetNames(typeof(AmtStyle)), br.ReadString());
					AmtStyle = (AmtStyle)(index >= 0 ? index : 0);
					AmtUnit = br.ReadString();
					List.Clear();
					int n = br.ReadInt32();
					for(int i=0; i<n; i++)
					{
						Cmpd cmpd = new Cmpd(this);
						cmpd.Read(br);
						List.Add(cmpd);
					}
					// Links are resolved only after every compound is read, because an internal
					// standard may come later in the list.
					for(int i=0; i<List.Count; i++)
					{
						int no = List[i].istd_no;
						List[i].istd = no == -1 ? null : List[no];
					}
					break;
				}
			}

			CalculateFunc();
		}

		public void Write(BinaryWriter bw)
		{
			bw.Write(0);
			bw.Write(RespStyle.ToString());
			bw.Write(AmtStyle.ToString());
			bw.Write(AmtUnit);
			bw.Write(List.Count);
			for(int i=0; i<List.Count; i++)
				List[i].Write(bw);
		}
	}
}
