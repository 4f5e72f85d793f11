/*
 * Two fixed-size dialogs that edit shared values on DrawingSettings: a pair of comma-separated
 * layer-name lists, and a single label string. Each fills its boxes from DrawingSettings in the
 * constructor and writes back only in the OK button's Click handler, so closing the form any other
 * way leaves the settings unchanged.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace App.LayerTools
{
	/// <summary>The layer mapping of ETTCZHH: source and target layer names, comma-separated, in the same order.</summary>
	public class LayerMappingDialog : Form
	{
		private readonly TextBox sourceBox = new TextBox { Location = new Point(12, 12), Width = 360, TabIndex = 0 };
		private readonly TextBox targetBox = new TextBox { Location = new Point(12, 44), Width = 360, TabIndex = 1 };

		public LayerMappingDialog()
		{
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 80), TabIndex = 2 };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 80), TabIndex = 3 };
			sourceBox.Text = string.Join(",", DrawingSettings.SourceLayerNames);
			targetBox.Text = string.Join(",", DrawingSettings.TargetLayerNames);
			Controls.AddRange(new Control[] { sourceBox, targetBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(384, 116);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ok.Click += (s, e) =>
			{
				// Each list is split and stored on its own, with no check that the source and
				// target counts agree.
				DrawingSettings.SourceLayerNames = Split(sourceBox.Text);
				DrawingSettings.TargetLayerNames = Split(targetBox.Text);
				// Confirmed is set only here, so it stays false when the dialog is cancelled or
				// closed.
				Confirmed = true;
			};
		}

		public bool Confirmed { get; private set; }

		/// <summary>
		/// Entries are trimmed and empty ones dropped, so " A, ,B," gives [A, B] and an empty box
		/// gives an empty list.
		/// </summary>
		private static List<string> Split(string text) => text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
	}

	/// <summary>Asks the label text (DrawingSettings.LabelText).</summary>
	public class LabelTextDialog : Form
	{
		public LabelTextDialog()
		{
			TextBox textBox = new TextBox { Location = new Point(12, 12), Width = 260, Text = DrawingSettings.LabelText, TabIndex = 0 };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(197, 44), TabIndex = 1 };
			Controls.AddRange(new Control[] { textBox, ok });
			AcceptButton = ok;
			ClientSize = new Size(284, 80);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			// Enter also reaches this handler through AcceptButton, and the text is stored exactly
			// as typed, without trimming.
			ok.Click += (s, e) => DrawingSettings.LabelText = textBox.Text;
		}
	}
}
