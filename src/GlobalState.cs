/*
 * Program-wide state: the security-key check and the small helpers the library shares.
 */
using System;
using System.Text;
using System.Windows.Forms;
using U2000.TokenInterop;

namespace U2000
{
	public static class GlobalState
	{
		/// <summary>
		/// Every token call gets this same buffer, so ETWriteFreq60 writes through the context that
		/// General enumerates and opens.
		/// </summary>
		static byte[] ctx = new byte[1024];	// 加密锁上下文
		/// <summary>
		/// Stays null until General is first read, then caches the answer; a token attached after
		/// that first read is not seen.
		/// </summary>
		static bool? general;

		// 加密锁存在且已打开; 只检查一次
		public static bool General
		{
			get
			{
				if(general == null)
				{
					uint count = 0;
					// The && chain opens a token only after enumeration succeeds and finds at
					// least one.
					general = ETokenNative.ETEnum(ctx, ref count) == ETokenNative.S_SUCCESS && count > 0
						&& ETokenNative.ETOpen(ctx) == ETokenNative.S_SUCCESS;
				}
				return general.Value;
			}
		}

		// 采样频率写入加密锁
		public static bool ETWriteFreq60(float freq60)
		{
			// BitConverter gives the 4 bytes in machine byte order; they are written at offset 0
			// of the named token file.
			byte[] b = BitConverter.GetBytes(freq60);
			uint st = ETokenNative.ETWriteFile(ctx, "0F60", 0, b, b.Length);
			if(st != ETokenNative.S_SUCCESS)
			{
				// On a failing status the message is shown and false returned; nothing is retried.
				ETokenNative.Msg(st, UiTexts.Messages.WorkStation);
				return false;
			}
			return true;
		}

		public static void MsgE(string caption, string text)
		{
			MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static DialogResult MsgQ(string caption, string text)
		{
			return MessageBox.Show(text, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}

		/// <summary>
		/// Encoding.Default depends on the platform, so Str and Bytes round-trip only characters
		/// that encoding can hold.
		/// </summary>
		public static string Str(byte[] b) { return Encoding.Default.GetString(b); }
		public static byte[] Bytes(string s) { return Encoding.Default.GetBytes(s); }
	}
}
