/*
 * Baseline styles, manual integration command kinds, and a callback signature that reports a peak
 * boundary with its time, sign and values.
 */
namespace U2000.analysis
{
	public enum BsStyle
	{
		General = 0,
		ForwHorz = 1,
		BackHorz = 2
	}

	public enum ManualStyle
	{
		AddPosi,
		AddNeg,
		Delete,
		Split,
		MoveV,
		SinglePeak,
		HoldBase,
		TgntHead,
		TgntTail,
		ForwH,
		BackH,
		Group,
		Noise,
		Drift
	}

	public delegate bool NotifyPeakChangingHandler(float time, bool positive, bool start, float baseValue, float curValue);
}
