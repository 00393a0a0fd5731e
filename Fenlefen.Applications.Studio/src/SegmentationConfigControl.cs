using System;
using System.Drawing;
using System.Windows.Forms;

using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio
{
	/// <summary>
	/// Algorithms of the MATLAB function Segment; the integer value of each member is the code
	/// passed to it as third argument.
	/// </summary>
	public enum SegmentationAlgorithm
	{
		/// <summary>
		/// Recursive two-way normalized cuts (code 0).
		/// </summary>
		NormalizedCut,

		/// <summary>
		/// Spectral clustering with k-means (code 1).
		/// </summary>
		SpectralClustering
	}

	/// <summary>
	/// Settings panel for the segmentation: which terms make up the edge weights, their weights,
	/// how the pixel graph is condensed and how the condensed graph is segmented. The numbers are
	/// kept in fields, because the segmentation reads them for every pair of pixels, and a value
	/// set from code is stored exactly even where the box can only show it clamped to its range.
	/// </summary>
	public class SegmentationConfigControl : UserControl
	{
		private CheckBox useColorCheckBox;
		private CheckBox useDepthCheckBox;
		private CheckBox useNormalCheckBox;
		private CheckBox useElementCheckBox;
		private CheckBox useGroupCheckBox;
		private CheckBox useImportanceCheckBox;
		private CheckBox useCoherencyCheckBox;
		private CheckBox useCondensingThresholdCheckBox;
		private CheckBox useMatlabCheckBox;
		private NumericUpDown constantWeightNumericUpDown;
		private NumericUpDown colorWeightNumericUpDown;
		private NumericUpDown depthWeightNumericUpDown;
		private NumericUpDown depthBiasNumericUpDown;
		private NumericUpDown normalWeightNumericUpDown;
		private NumericUpDown elementWeightNumericUpDown;
		private NumericUpDown groupWeightNumericUpDown;
		private NumericUpDown importanceWeightNumericUpDown;
		private NumericUpDown coherencyWeightNumericUpDown;
		private NumericUpDown condensingThresholdNumericUpDown;
		private NumericUpDown segmentCountWeightNumericUpDown;
		private ComboBox algorithmComboBox;

		private float constantWeight = 0;
		private float colorWeight = 10;
		private float depthWeight = 100;
		private float depthBias = 1;
		private float normalWeight = 1;
		private float elementWeight = 1;
		private float groupWeight = 1;
		private float importanceWeight = 1;
		private float coherencyWeight = 1;
		private float condensingThreshold = 1;
		private float segmentCountWeight = 1;
		private SegmentationAlgorithm algorithm = SegmentationAlgorithm.NormalizedCut;

		/// <summary>
		/// Set while a property writes into a box, so the box's change handler leaves the field
		/// alone.
		/// </summary>
		private bool settingBox;

		public SegmentationConfigControl()
		{
			SuspendLayout();
			int row = 0;
			constantWeightNumericUpDown = AddNumericUpDown(row++, "Constant weight", constantWeight, 0, 100);
			colorWeightNumericUpDown = AddNumericUpDown(row, null, colorWeight, 0, 1000);
			useColorCheckBox = AddCheckBox(row++, 79, "Use color", true);
			depthWeightNumericUpDown = AddNumericUpDown(row, null, depthWeight, 0, 10000);
			useDepthCheckBox = AddCheckBox(row++, 79, "Use depth", false);
			depthBiasNumericUpDown = AddNumericUpDown(row++, "Depth bias", depthBias, 0.01f, 1000);
			normalWeightNumericUpDown = AddNumericUpDown(row, null, normalWeight, 0, 1000);
			useNormalCheckBox = AddCheckBox(row++, 79, "Use normal", false);
			elementWeightNumericUpDown = AddNumericUpDown(row, null, elementWeight, 0, 1000);
			useElementCheckBox = AddCheckBox(row++, 79, "Use element", false);
			groupWeightNumericUpDown = AddNumericUpDown(row, null, groupWeight, 0, 1000);
			useGroupCheckBox = AddCheckBox(row++, 79, "Use group", false);
			importanceWeightNumericUpDown = AddNumericUpDown(row, null, importanceWeight, 0, 1000);
			useImportanceCheckBox = AddCheckBox(row++, 79, "Use importance", false);
			coherencyWeightNumericUpDown = AddNumericUpDown(row, null, coherencyWeight, 0.01f, 1000);
			useCoherencyCheckBox = AddCheckBox(row++, 79, "Use coherency", false);
			condensingThresholdNumericUpDown = AddNumericUpDown(row, null, condensingThreshold, 0, 2);
			condensingThresholdNumericUpDown.DecimalPlaces = 6;
			condensingThresholdNumericUpDown.Increment = 0.01m;
			useCondensingThresholdCheckBox = AddCheckBox(row++, 79, "Fixed condensing threshold", false);
			useMatlabCheckBox = AddCheckBox(row++, 3, "Segment with MATLAB", false);
			segmentCountWeightNumericUpDown = AddNumericUpDown(row++, "Segment count weight", segmentCountWeight, 0, 1000);

			algorithmComboBox = new ComboBox();
			algorithmComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			algorithmComboBox.Location = new Point(3, 3 + row * 26);
			algorithmComboBox.Size = new Size(150, 21);
			algorithmComboBox.DataSource = Enum.GetValues(typeof(SegmentationAlgorithm));
			algorithmComboBox.SelectedIndexChanged += algorithmComboBox_SelectedIndexChanged;
			Controls.Add(algorithmComboBox);
			Label algorithmLabel = new Label();
			algorithmLabel.AutoSize = true;
			algorithmLabel.Location = new Point(159, 6 + row * 26);
			algorithmLabel.Text = "Algorithm";
			Controls.Add(algorithmLabel);
			row++;

			Name = "SegmentationConfigControl";
			Size = new Size(280, 6 + row * 26);
			ResumeLayout(false);
			PerformLayout();
		}

		//**********************************************************************

		[SerializableProperty]
		public SegmentationAlgorithm Algorithm
		{
			get { return algorithm; }
			set
			{
				algorithm = value;
				algorithmComboBox.SelectedItem = value;
			}
		}

		[SerializableProperty]
		public float CoherencyWeight
		{
			get { return coherencyWeight; }
			set { coherencyWeight = value; SetBox(coherencyWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public float ColorWeight
		{
			get { return colorWeight; }
			set { colorWeight = value; SetBox(colorWeightNumericUpDown, value); }
		}

		/// <summary>
		/// The segmentation writes the threshold it found back here in automatic mode, so any
		/// positive value is kept, however small.
		/// </summary>
		[SerializableProperty]
		public float CondensingThreshold
		{
			get { return condensingThreshold; }
			set { condensingThreshold = value; SetBox(condensingThresholdNumericUpDown, value); }
		}

		[SerializableProperty]
		public float ConstantWeight
		{
			get { return constantWeight; }
			set { constantWeight = value; SetBox(constantWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public float DepthBias
		{
			get { return depthBias; }
			set { depthBias = value; SetBox(depthBiasNumericUpDown, value); }
		}

		[SerializableProperty]
		public float DepthWeight
		{
			get { return depthWeight; }
			set { depthWeight = value; SetBox(depthWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public float ElementWeight
		{
			get { return elementWeight; }
			set { elementWeight = value; SetBox(elementWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public float GroupWeight
		{
			get { return groupWeight; }
			set { groupWeight = value; SetBox(groupWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public float ImportanceWeight
		{
			get { return importanceWeight; }
			set { importanceWeight = value; SetBox(importanceWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public float NormalWeight
		{
			get { return normalWeight; }
			set { normalWeight = value; SetBox(normalWeightNumericUpDown, value); }
		}

		/// <summary>
		/// Passed to the MATLAB function Segment; it weighs the number of segments against the
		/// cost of the cuts.
		/// </summary>
		[SerializableProperty]
		public float SegmentCountWeight
		{
			get { return segmentCountWeight; }
			set { segmentCountWeight = value; SetBox(segmentCountWeightNumericUpDown, value); }
		}

		[SerializableProperty]
		public bool UseCoherency
		{
			get { return useCoherencyCheckBox.Checked; }
			set { useCoherencyCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool UseColor
		{
			get { return useColorCheckBox.Checked; }
			set { useColorCheckBox.Checked = value; }
		}

		/// <summary>
		/// True: the graph is condensed with CondensingThreshold as given. False: a threshold is
		/// searched for that gives 50 to 100 condensed nodes.
		/// </summary>
		[SerializableProperty]
		public bool UseCondensingThreshold
		{
			get { return useCondensingThresholdCheckBox.Checked; }
			set { useCondensingThresholdCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool UseDepth
		{
			get { return useDepthCheckBox.Checked; }
			set { useDepthCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool UseElement
		{
			get { return useElementCheckBox.Checked; }
			set { useElementCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool UseGroup
		{
			get { return useGroupCheckBox.Checked; }
			set { useGroupCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool UseImportance
		{
			get { return useImportanceCheckBox.Checked; }
			set { useImportanceCheckBox.Checked = value; }
		}

		/// <summary>
		/// True: the condensed graph is segmented by the MATLAB function Segment. False: every
		/// condensed node is a segment.
		/// </summary>
		[SerializableProperty]
		public bool UseMatlab
		{
			get { return useMatlabCheckBox.Checked; }
			set { useMatlabCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool UseNormal
		{
			get { return useNormalCheckBox.Checked; }
			set { useNormalCheckBox.Checked = value; }
		}

		//**********************************************************************

		/// <summary>
		/// Adds a check box to a row, at the given left edge.
		/// </summary>
		private CheckBox AddCheckBox(int row, int left, string text, bool check)
		{
			CheckBox checkBox = new CheckBox();
			checkBox.AutoSize = true;
			checkBox.Checked = check;
			checkBox.Location = new Point(left, 4 + row * 26);
			checkBox.Text = text;
			checkBox.UseVisualStyleBackColor = true;
			Controls.Add(checkBox);
			return checkBox;
		}

		/// <summary>
		/// Adds a number box at the left of a row, with a label to its right unless the row has a
		/// check box there. Its changes are copied into the matching field.
		/// </summary>
		private NumericUpDown AddNumericUpDown(int row, string text, float value, float minimum, float maximum)
		{
			NumericUpDown numericUpDown = new QuietNumericUpDown();
			numericUpDown.DecimalPlaces = 2;
			numericUpDown.Minimum = (decimal)minimum;
			numericUpDown.Maximum = (decimal)maximum;
			numericUpDown.Value = (decimal)value;
			numericUpDown.Location = new Point(3, 3 + row * 26);
			numericUpDown.Size = new Size(70, 20);
			numericUpDown.ValueChanged += numericUpDown_ValueChanged;
			Controls.Add(numericUpDown);

			if (text != null)
			{
				Label label = new Label();
				label.AutoSize = true;
				label.Location = new Point(79, 6 + row * 26);
				label.Text = text;
				Controls.Add(label);
			}
			return numericUpDown;
		}

		/// <summary>
		/// Shows a value in a box, clamped to the box's range.
		/// </summary>
		private void SetBox(NumericUpDown numericUpDown, float value)
		{
			settingBox = true;
			numericUpDown.Value = Math.Max(numericUpDown.Minimum,
				Math.Min(numericUpDown.Maximum, (decimal)value));
			settingBox = false;
		}

		private void algorithmComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (algorithmComboBox.SelectedItem != null)
			{
				algorithm = (SegmentationAlgorithm)algorithmComboBox.SelectedItem;
			}
		}

		private void numericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (settingBox)
			{
				return;
			}

			float value = (float)((NumericUpDown)sender).Value;
			if (sender == constantWeightNumericUpDown)
				constantWeight = value;
			else if (sender == colorWeightNumericUpDown)
				colorWeight = value;
			else if (sender == depthWeightNumericUpDown)
				depthWeight = value;
			else if (sender == depthBiasNumericUpDown)
				depthBias = value;
			else if (sender == normalWeightNumericUpDown)
				normalWeight = value;
			else if (sender == elementWeightNumericUpDown)
				elementWeight = value;
			else if (sender == groupWeightNumericUpDown)
				groupWeight = value;
			else if (sender == importanceWeightNumericUpDown)
				importanceWeight = value;
			else if (sender == coherencyWeightNumericUpDown)
				coherencyWeight = value;
			else if (sender == condensingThresholdNumericUpDown)
				condensingThreshold = value;
			else if (sender == segmentCountWeightNumericUpDown)
				segmentCountWeight = value;
		}
	}
}
