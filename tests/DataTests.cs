/*
 * Unit tests for DataArr value setting, binary round trips and text formatting, ManuName
 * persistence, UI text file save and load, and token enumeration with no token present. Rt writes
 * one array, gives the second array the same type and element count, reads the bytes back into it,
 * and returns the written bytes so tests can check the layout.
 */
using System;
using System.IO;
using System.Windows.Forms;
using U2000;
using U2000.data;
using U2000.TokenInterop;
using Xunit;

public class DataTests
{
	static byte[] Rt(DataArr a, DataArr b)
	{
		var ms = new MemoryStream();
		a.Write(new BinaryWriter(ms));
		byte[] raw = ms.ToArray();
		// Read depends on the type and element count, so these are copied before reading.
		b.nc_type = a.nc_type; b.ElemsNum = a.ElemsNum;
		b.Read(new BinaryReader(new MemoryStream(raw)));
		return raw;
	}

	[Fact]
	public void DataArrSetValue()
	{
		var a = new DataArr();
		a.SetValue("s", "ab");
		Assert.Equal(NC_Type.NC_CHAR, a.nc_type);
		// A string is stored as its bytes followed by a terminating zero.
		Assert.Equal(new byte[] { 97, 98, 0 }, a.bytes);
		a.SetValue("f", 1.5f);
		Assert.Equal(new[] { 1.5f }, a.floats);
		a.SetValue("fs", new[] { 1f, 2f });
		Assert.Equal(2, a.ElemsNum);
		a.SetValue("i", new[] { 7 });
		Assert.Equal(NC_Type.NC_INT, a.nc_type);
		a.SetValue("b", new byte[] { 1 });
		Assert.Equal(NC_Type.NC_BYTE, a.nc_type);
		var e = Assert.Throws<Exception>(() => a.SetValue("d", 2.0));
		Assert.StartsWith(UiTexts.Messages.NoImplValue, e.Message);
	}

	[Fact]
	public void DataArrRoundTrip()
	{
		var a = new DataArr(); var b = new DataArr();
		a.SetValue("s", "ab");
		// Output is padded to a multiple of four bytes: "ab" plus its zero becomes 4 bytes, and
		// three big-endian shorts (0x0102 → 1,2; -2 → FF FE; 3 → 0,3) take 6 bytes padded to 8.
		Assert.Equal(new byte[] { 97, 98, 0, 0 }, Rt(a, b));
		Assert.Equal("ab", b.ToString());
		a.nc_type = NC_Type.NC_SHORT; a.shorts = new short[] { 0x0102, -2, 3 };
		Assert.Equal(new byte[] { 1, 2, 0xFF, 0xFE, 0, 3, 0, 0 }, Rt(a, b));
		Assert.Equal(a.shorts, b.shorts);
	}

	[Fact]
	public void DataArrToString()
	{
		var a = new DataArr();
		a.SetValue("f", new[] { 1.5f, 2f });
		Assert.Equal("1.5 2", a.ToString());
		// A two-element array prints plainly, but this 101-element array prints with two decimals,
		// and 250000 in it prints in E2 format.
		float[] f = new float[101]; f[0] = 2.5f;
		a.SetValue("f", f);
		Assert.StartsWith("2.50 0.00 ", a.ToString());
		f[0] = 250000f;
		Assert.StartsWith(250000f.ToString("E2") + " ", a.ToString());
	}

	[Fact]
	public void ManuNameRoundTrip()
	{
		var a = new ManuName(1.25f, "苯");
		var ms = new MemoryStream();
		a.Write(new BinaryWriter(ms));
		var b = new ManuName(0, "");
		b.Read(new BinaryReader(new MemoryStream(ms.ToArray())));
		Assert.True(a.Identical(b));
		Assert.False(a.Identical(new ManuName(1.25f, "x")));
	}

	[Fact]
	public void UiTextsSaveLoad()
	{
		var t = new txtU2000("UTEST") { Save = "a\r\nb", Noise = "N" };
		t.SaveFile();
		string file = Application.StartupPath + UiTexts.dir + "UTEST.TXT";
		// LoadFile must skip the unknown section, keep the multi-line Save value, and leave the
		// unsaved Drift at its default.
		File.AppendAllText(file, "[Unknown]\tz\r\n");
		var u = new txtU2000("UTEST");
		u.LoadFile();
		File.Delete(file);
		Assert.Equal("a\r\nb", u.Save);
		Assert.Equal("N", u.Noise);
		Assert.Equal("漂移", u.Drift);
	}

	[Fact]
	public void ETokenNoKey()
	{
		Assert.Equal("A1F", ETokenNative.HexStr(new byte[] { 0x0A, 0x1F }));
		uint n = 9;
		// With no token, ETEnum returns E_NO_LIST and resets the count from 9 to 0, and General
		// stays false.
		Assert.Equal(ETokenNative.E_NO_LIST, ETokenNative.ETEnum(new byte[1024], ref n));
		Assert.Equal(0u, n);
		Assert.False(GlobalState.General);
	}
}
