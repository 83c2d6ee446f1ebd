/*
 * Answers the next message box from inside its modal loop: a Windows Forms timer sets the open
 * form's DialogResult and keeps its caption.
 */
using System.Windows.Forms;

namespace U2000.Tests
{
	static class Answer
	{
		public static string Caption;	// 最近回答的对话框标题

		public static void Next(DialogResult r)
		{
			Caption = null;
			var t = new Timer { Interval = 100 };
			t.Tick += (s, e) =>
			{
				if(Application.OpenForms.Count == 0)
					return;
				var f = Application.OpenForms[Application.OpenForms.Count - 1];
				Caption = f.Text;
				f.DialogResult = r;
				t.Dispose();
			};
			t.Start();
		}
	}
}
