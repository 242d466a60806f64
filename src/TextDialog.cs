using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelveZa
{
	internal class TextDialog : Form
	{
		/// <summary>
		/// Returns the untrimmed text, while the preview uses the trimmed text.
		/// </summary>
		public string Value { get { return box.Text; } }
		TextBox box = new TextBox();
		PictureBox preview = new PictureBox();
		/// <summary>
		/// Defaults to the first swatch colour, so the preview and the result agree before any
		/// swatch is clicked.
		/// </summary>
		public Color Chosen = Color.FromArgb(245, 179, 1);

		public TextDialog()
		{
			Text = "✍️ " + L.T("नाम / शब्द से charm", "Charm from a name / word") + " — PelveZa";
			Font = new Font("Nirmala UI", 12);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false; MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(520, 400);
			Label lab = new Label {
				Text = L.T("कोई भी नाम या शब्द लिखें (जैसे: आकृति, माँ, जय श्री राम, LIC):",
				           "Type any name or word (e.g. Aakriti, Maa, Jai Shri Ram):"),
				Left = 16, Top = 14, Width = 490, Height = 52 };
			box.SetBounds(16, 70, 488, 34);
			box.Text = L.T("शुभ लाभ", "Lucky");
			box.TextChanged += delegate { Redraw(); };
			Controls.Add(lab); Controls.Add(box);
			Color[] swatches = {
				Color.FromArgb(245, 179, 1), Color.FromArgb(255, 122, 0), Color.FromArgb(224, 32, 27),
				Color.FromArgb(224, 69, 123), Color.FromArgb(31, 111, 209), Color.FromArgb(19, 136, 8),
				Color.FromArgb(140, 70, 200), Color.FromArgb(190, 198, 210) };
			for (int i = 0; i < swatches.Length; i++) {
				var b = new Button { BackColor = swatches[i], Left = 16 + i * 58, Top = 114, Width = 50, Height = 34, FlatStyle = FlatStyle.Flat };
				// Each handler needs its own copy of the colour, because the loop variable i is
				// shared by all handlers and would read past the array once the loop ends.
				Color c = swatches[i];
				b.Click += delegate { Chosen = c; Redraw(); };
				Controls.Add(b);
			}
			preview.SetBounds(16, 158, 488, 170);
			preview.SizeMode = PictureBoxSizeMode.Zoom;
			preview.BackColor = Color.FromArgb(40, 44, 60);
			Controls.Add(preview);
			// DialogResult OK closes the dialog, and the caller then reads Value and Chosen.
			var create = new Button { Text = "✅ " + L.T("बनाएँ", "Create"), Left = 280, Top = 342, Width = 110, Height = 42, DialogResult = DialogResult.OK };
			var cancel = new Button { Text = L.T("रद्द", "Cancel"), Left = 396, Top = 342, Width = 108, Height = 42, DialogResult = DialogResult.Cancel };
			Controls.Add(create); Controls.Add(cancel);
			AcceptButton = create; CancelButton = cancel;
			Redraw();
		}

		void Redraw()
		{
			// The old image is disposed only after the replacement is assigned, so the PictureBox
			// never holds a disposed image. Blank or whitespace-only text clears the preview
			// without calling TextCharm.Make.
			Image old = preview.Image;
			preview.Image = box.Text.Trim().Length > 0 ? TextCharm.Make(box.Text.Trim(), Chosen) : null;
			if (old != null) old.Dispose();
		}
	}
}
