using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio
{
	/// <summary>
	/// Tool window beside the viewer that hosts the settings controls of the current style and
	/// segmentation. The controls raise no change events, so this window redraws the viewer: after
	/// the controls change and when Redraw is pressed. It also saves and loads the settings of each
	/// control and loads keyframed segmentation parameters for animations.
	/// </summary>
	internal class ConfigForm : Form
	{
		private ViewerForm viewerForm;
		private Control styleControl, segmentationControl;
		private Control hostedStyleControl, hostedSegmentationControl;
		private SegmentationParametersInterpolator interpolator;
		private float time;
		private bool placed;

		private GroupBox styleGroupBox, segmentationGroupBox;
		private Button saveStyleButton, loadStyleButton;
		private Button saveSegmentationButton, loadSegmentationButton, keyframesButton;
		private Label keyframesLabel;
		private Button redrawButton;

		/// <summary>
		/// Creates the window, owned by the viewer and hidden until a control is hosted.
		/// </summary>
		public ConfigForm(ViewerForm viewerForm)
		{
			this.viewerForm = viewerForm;

			SuspendLayout();
			styleGroupBox = new GroupBox();
			styleGroupBox.Text = "Style";
			saveStyleButton = AddButton(styleGroupBox, "Save...", saveStyleButton_Click);
			loadStyleButton = AddButton(styleGroupBox, "Load...", loadStyleButton_Click);
			Controls.Add(styleGroupBox);

			segmentationGroupBox = new GroupBox();
			segmentationGroupBox.Text = "Segmentation";
			saveSegmentationButton = AddButton(segmentationGroupBox, "Save...", saveSegmentationButton_Click);
			loadSegmentationButton = AddButton(segmentationGroupBox, "Load...", loadSegmentationButton_Click);
			keyframesButton = AddButton(segmentationGroupBox, "Keyframes...", keyframesButton_Click);
			keyframesLabel = new Label();
			keyframesLabel.AutoSize = true;
			segmentationGroupBox.Controls.Add(keyframesLabel);
			Controls.Add(segmentationGroupBox);

			redrawButton = AddButton(this, "Redraw", redrawButton_Click);

			Text = "Configuration";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Owner = viewerForm;
			FormClosing += ConfigForm_FormClosing;
			ResumeLayout(false);
		}

		//**********************************************************************

		/// <summary>
		/// The settings control of the current style, or null. Shown by the next UpdateControls.
		/// </summary>
		public Control StyleControl
		{
			get { return styleControl; }
			set { styleControl = value; }
		}

		/// <summary>
		/// The settings control of the current segmentation, or null. Shown by the next
		/// UpdateControls.
		/// </summary>
		public Control SegmentationControl
		{
			get { return segmentationControl; }
			set { segmentationControl = value; }
		}

		//**********************************************************************

		/// <summary>
		/// Applies the keyframed segmentation parameters, if any are loaded, for an animation time.
		/// </summary>
		public void SetTime(float time)
		{
			this.time = time;
			if (interpolator != null)
			{
				interpolator.SetTime(time);
			}
		}

		/// <summary>
		/// Hosts the current controls, shows the window if there is one and hides it otherwise. A
		/// replaced control belonged to a disposed style or segmentation and is disposed. If a style
		/// control is shown or a new segmentation arrived, the viewer is redrawn once the caller's
		/// event handler has finished, so everything the caller sets up after this call (such as
		/// the renderer of a newly loaded scene) is in place.
		/// </summary>
		public void UpdateControls()
		{
			bool newSegmentation = segmentationControl != null &&
				segmentationControl != hostedSegmentationControl;

			SuspendLayout();
			if (hostedStyleControl != styleControl)
			{
				Replace(styleGroupBox, hostedStyleControl, styleControl);
				hostedStyleControl = styleControl;
			}
			if (hostedSegmentationControl != segmentationControl)
			{
				Replace(segmentationGroupBox, hostedSegmentationControl, segmentationControl);
				hostedSegmentationControl = segmentationControl;
				// Keyframes drive the control they were loaded for only.
				interpolator = null;
				keyframesLabel.Text = "No keyframes loaded";
			}

			// Style box at the left, segmentation box to its right, Redraw below both.
			int right = 6, bottom = 6;
			if (styleControl != null)
			{
				LayOut(styleGroupBox, right, new Button[] { saveStyleButton, loadStyleButton }, null);
				right = styleGroupBox.Right + 6;
				bottom = styleGroupBox.Bottom;
			}
			if (segmentationControl != null)
			{
				LayOut(segmentationGroupBox, right,
					new Button[] { saveSegmentationButton, loadSegmentationButton, keyframesButton },
					keyframesLabel);
				right = segmentationGroupBox.Right + 6;
				bottom = Math.Max(bottom, segmentationGroupBox.Bottom);
			}
			styleGroupBox.Visible = styleControl != null;
			segmentationGroupBox.Visible = segmentationControl != null;
			redrawButton.Location = new Point(6, bottom + 6);
			ClientSize = new Size(right, redrawButton.Bottom + 6);
			ResumeLayout(false);

			if (styleControl == null && segmentationControl == null)
			{
				Hide();
				return;
			}

			if (!placed)
			{
				Location = new Point(viewerForm.Right, viewerForm.Top);
				placed = true;
			}
			Show();

			if (styleControl != null || newSegmentation)
			{
				viewerForm.BeginInvoke(new MethodInvoker(Redraw));
			}
		}

		//**********************************************************************

		private Button AddButton(Control parent, string text, EventHandler click)
		{
			Button button = new Button();
			button.Size = new Size(85, 23);
			button.Text = text;
			button.UseVisualStyleBackColor = true;
			button.Click += click;
			parent.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Places a group box with its control at the top, the buttons in a row below and the
		/// label, if any, below the buttons.
		/// </summary>
		private void LayOut(GroupBox groupBox, int left, Button[] buttons, Label label)
		{
			Control control = groupBox == styleGroupBox ? styleControl : segmentationControl;
			control.Location = new Point(6, 19);

			int x = 6, y = control.Bottom + 6;
			foreach (Button button in buttons)
			{
				button.Location = new Point(x, y);
				x = button.Right + 6;
			}
			y += buttons[0].Height + 6;
			if (label != null)
			{
				label.Location = new Point(6, y);
				y += 19;
			}

			groupBox.Location = new Point(left, 6);
			groupBox.Size = new Size(Math.Max(control.Right, x) + 6, y);
		}

		/// <summary>
		/// Redraws without segmenting again, unless there are no segments yet.
		/// </summary>
		private void Redraw()
		{
			if (!viewerForm.IsDisposed)
			{
				viewerForm.Draw(false);
			}
		}

		private void Replace(GroupBox groupBox, Control oldControl, Control newControl)
		{
			if (oldControl != null)
			{
				groupBox.Controls.Remove(oldControl);
				oldControl.Dispose();
			}
			if (newControl != null)
			{
				groupBox.Controls.Add(newControl);
			}
		}

		/// <summary>
		/// Writes the marked properties of a control to an XML file the user chooses.
		/// </summary>
		private void SaveSettings(Control control)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Settings files (*.xml)|*.xml";
			dialog.Title = "Save Settings";
			dialog.FileName = control.GetType().Name + ".xml";

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				SaveSettings(control, dialog.FileName);
			}
		}

		/// <summary>
		/// Writes the marked properties of a control to an XML file.
		/// </summary>
		private void SaveSettings(Control control, string fileName)
		{
			try
			{
				using (Stream stream = File.Create(fileName))
				{
					new XmlPropertySerializer(control.GetType()).Serialize(stream, control);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to save settings '" + fileName + "':\n\n" + e.Message);
			}
		}

		/// <summary>
		/// Reads the marked properties of a control from an XML file the user chooses, then redraws
		/// with new segments.
		/// </summary>
		private void LoadSettings(Control control)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Settings files (*.xml)|*.xml";
			dialog.Title = "Load Settings";

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				LoadSettings(control, dialog.FileName);
			}
		}

		/// <summary>
		/// Reads the marked properties of a control from an XML file, then redraws with new
		/// segments.
		/// </summary>
		private void LoadSettings(Control control, string fileName)
		{
			try
			{
				using (Stream stream = File.OpenRead(fileName))
				{
					new XmlPropertySerializer(control.GetType()).Deserialize(stream, control);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to load settings '" + fileName + "':\n\n" + e.Message);
				return;
			}
			viewerForm.Draw();
		}

		//**********************************************************************

		private void ConfigForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing by the user only hides the window; the next style change shows it again.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		private void keyframesButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Keyframe files (*.xml)|*.xml";
			dialog.Title = "Load Segmentation Keyframes";

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				LoadKeyframes(dialog.FileName);
			}
		}

		/// <summary>
		/// Loads keyframed segmentation parameters, which then follow the animation time, and
		/// redraws with the parameters of the current frame.
		/// </summary>
		private void LoadKeyframes(string fileName)
		{
			try
			{
				interpolator = SegmentationParametersInterpolator.FromXmlFile(
					(SegmentationConfigControl)segmentationControl, fileName);
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to load keyframes '" + fileName + "':\n\n" + e.Message);
				return;
			}
			keyframesLabel.Text = "Keyframes: " + Path.GetFileName(fileName);
			interpolator.SetTime(time);
			viewerForm.Draw();
		}

		private void loadSegmentationButton_Click(object sender, EventArgs e)
		{
			LoadSettings(segmentationControl);
		}

		private void loadStyleButton_Click(object sender, EventArgs e)
		{
			LoadSettings(styleControl);
		}

		private void redrawButton_Click(object sender, EventArgs e)
		{
			viewerForm.Draw();
		}

		private void saveSegmentationButton_Click(object sender, EventArgs e)
		{
			SaveSettings(segmentationControl);
		}

		private void saveStyleButton_Click(object sender, EventArgs e)
		{
			SaveSettings(styleControl);
		}
	}
}
