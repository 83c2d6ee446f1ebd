/*
 * The one short example: reads a file of signal values (one a line) taken at a given number of
 * points per minute, runs the processing chain and prints the noise and drift and a row per peak.
 */
using System;
using System.IO;
using System.Globalization;
using U2000.data;

static class Program
{
	static int Main(string[] args)
	{
		float freq;
		if(args.Length != 2 || !File.Exists(args[0]) || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out freq))
		{
			Console.WriteLine("usage: example FILE POINTS_PER_MINUTE");
			return 1;
		}
		var cd = new ChromatogramData();
		foreach(string line in File.ReadAllLines(args[0]))
			if(line.Trim() != "")
				cd.ordinate_values.Add(float.Parse(line, CultureInfo.InvariantCulture));
		cd.analyse.Freq60 = freq;
		cd.Analysis(true, true);
		cd.Manual_Execute();
		cd.PrepareRltPeaks();
		cd.Calculate();
		cd.Make(false);

		Console.WriteLine(cd.sNoiseDrift);
		Console.WriteLine("time\theight\tarea\tarea%\twidth\tplates\ttailing\tresolution");
		foreach(var p in cd.RltPeaks)
			Console.WriteLine("{0:F3}\t{1:G4}\t{2:G4}\t{3:F2}\t{4:F4}\t{5:F0}\t{6:F3}\t{7:F2}",
				p.pkv.X, p.height, p.area, p.areaPer, p.width, p.plates, p.tailing, p.resolution);
		return 0;
	}
}
