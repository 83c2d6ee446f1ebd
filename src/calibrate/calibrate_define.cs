/*
 * Enums choosing the amount transform, calculation criteria, curve fit, origin handling and
 * response measure for calibration.
 */
namespace U2000.calibrate
{
	public enum AmtStyle     {Origin, LnOrigin, LgOrigin}
	public enum CalcuCriteria       {China, Europe, Japan, Custom}
	public enum CurveFit		{Free, PtToPt, Linear, Quadratic, Cubic}
	public enum OriStyle     {Ignore, With, Pass}

	public enum RespStyle     {Area, Height, SqrtArea, LnArea, LgArea}
}
