/*
 * Drives the segmentation settings of a SegmentationConfigControl over time from keyframes read
 * out of XML. A static factory, FromXmlFile or FromXmlStream, builds the instance and loads every
 * /SegmentationParams/KeyFrame element. Each parameter found in a keyframe is added as a point,
 * keyed by that keyframe's time, to the parameter's own interpolator. Later SetTime calls evaluate
 * each interpolator that holds points and write the result into the matching property of the
 * control, so nothing is applied until the XML has been loaded.
 */
using System.IO;
using System.Xml.XPath;
using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio
{
	internal class SegmentationParametersInterpolator
	{
		/// <summary>
		/// The control whose properties SetTime overwrites; it is supplied by the caller, not
		/// created here.
		/// </summary>
		private SegmentationConfigControl configControl;
		/// <summary>
		/// One interpolator per parameter, each holding (value, time) points from the keyframes
		/// that carry that parameter; an empty one means SetTime never touches that parameter.
		/// </summary>
		private Interpolator<float> coherencyWeightSpline = new Interpolator<float>();
		private Interpolator<float> colorWeightSpline = new Interpolator<float>();
		private Interpolator<float> condensingThresholdSpline = new Interpolator<float>();
		private Interpolator<float> constantWeightSpline = new Interpolator<float>();
		private Interpolator<float> depthBiasSpline = new Interpolator<float>();
		private Interpolator<float> depthWeightSpline = new Interpolator<float>();
		private Interpolator<float> elementWeightSpline = new Interpolator<float>();
		private Interpolator<float> groupWeightSpline = new Interpolator<float>();
		private Interpolator<float> importanceWeightSpline = new Interpolator<float>();
		private Interpolator<float> normalWeightSpline = new Interpolator<float>();
		private Interpolator<float> segmentCountSpline = new Interpolator<float>();

		/// <summary>
		/// Private so that instances come only from the factories, which load the keyframes right
		/// after construction.
		/// </summary>
		private SegmentationParametersInterpolator(SegmentationConfigControl configControl)
		{
			this.configControl = configControl;
		}

		private void LoadXmlFile(string fileName)
		{
			// The using block closes the file even when parsing throws.
			using (Stream stream = File.OpenRead(fileName)) {
				LoadXmlStream(stream);
			}
		}

		private void LoadXmlStream(Stream stream)
		{
			// Only KeyFrame elements directly under a SegmentationParams root are read; a document
			// with another root yields no points and no error.
			XPathDocument document = new XPathDocument(stream);
			XPathNavigator nav = document.CreateNavigator();
			XPathNodeIterator keyFrameIter = (XPathNodeIterator) nav.Evaluate("/SegmentationParams/KeyFrame");
			while (keyFrameIter.MoveNext()) {
				ReadXmlKeyframe(nav, keyFrameIter);
			}
		}

		/// <summary>
		/// Reads the keyframe at the iterator's current position: each child name is evaluated
		/// relative to that node, and only the first matching child counts.
		/// </summary>
		private void ReadXmlKeyframe(XPathNavigator nav, XPathNodeIterator keyFrameIter)
		{
			XPathNodeIterator nodes;
			// Read keyframe's time.
			float time = 0;
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("Time"), keyFrameIter);
			if(nodes.MoveNext()) {
				// A keyframe without a Time child stays at time 0; ValueAsDouble throws if the
				// text is not numeric, which aborts the whole load.
				time = (float) nodes.Current.ValueAsDouble;
			}
			// Read keyframe's parameters.
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("CoherencyWeight"), keyFrameIter);
			// Every parameter is optional per keyframe, so different splines can end up with
			// different numbers of points at different times.
			if(nodes.MoveNext()) {
				coherencyWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("ColorWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				colorWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("CondensingThreshold"), keyFrameIter);
			if(nodes.MoveNext()) {
				condensingThresholdSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("ConstantWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				constantWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("DepthBias"), keyFrameIter);
			if(nodes.MoveNext()) {
				depthBiasSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("DepthWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				depthWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("ElementWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				elementWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("GroupWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				groupWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("ImportanceWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				importanceWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("NormalWeight"), keyFrameIter);
			if(nodes.MoveNext()) {
				normalWeightSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
			nodes = (XPathNodeIterator) nav.Evaluate(nav.Compile("SegmentCount"), keyFrameIter);
			if(nodes.MoveNext()) {
				segmentCountSpline.AddPoint((float) nodes.Current.ValueAsDouble, time);
			}
		}


		/// <summary>
		/// Applies the interpolated values for the given time to the control. A parameter whose
		/// spline has no points keeps whatever the control already holds; for example, if only
		/// ColorWeight appeared, at times 0 and 10, SetTime(5) changes only ColorWeight.
		/// </summary>
		public void SetTime(float time)
		{
			if (coherencyWeightSpline.Count > 0)
				configControl.CoherencyWeight = 
					coherencyWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (colorWeightSpline.Count > 0) 
				configControl.ColorWeight = 
					colorWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (condensingThresholdSpline.Count > 0)
				configControl.CondensingThreshold = 
					condensingThresholdSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (constantWeightSpline.Count > 0)
				configControl.ConstantWeight = 
					constantWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (depthBiasSpline.Count > 0)
				configControl.DepthBias = 
					depthBiasSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (depthWeightSpline.Count > 0)
				configControl.DepthWeight = 
					depthWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (elementWeightSpline.Count > 0)
				configControl.ElementWeight = 
					elementWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (groupWeightSpline.Count > 0)
				configControl.GroupWeight = 
					groupWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (importanceWeightSpline.Count > 0)
				configControl.ImportanceWeight = 
					importanceWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			if (normalWeightSpline.Count > 0)
				configControl.NormalWeight = 
					normalWeightSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
			// The segment count spline feeds the SegmentCountWeight property.
			if (segmentCountSpline.Count > 0)
				configControl.SegmentCountWeight = 
					segmentCountSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
		}

		/// <summary>
		/// Creates an interpolator bound to configControl and loads keyframes from the named file;
		/// file and XML errors propagate and no instance is returned.
		/// </summary>
		public static SegmentationParametersInterpolator FromXmlFile(
		                SegmentationConfigControl configControl, string fileName)
		{
			SegmentationParametersInterpolator interpolator =
					new SegmentationParametersInterpolator(configControl);
			interpolator.LoadXmlFile(fileName);

			return interpolator;
		}

		/// <summary>
		/// Same as FromXmlFile but reads an already open stream, which stays with the caller and is
		/// not closed here.
		/// </summary>
		public static SegmentationParametersInterpolator FromXmlStream(
		                SegmentationConfigControl configControl, Stream stream)
		{
			SegmentationParametersInterpolator interpolator =
					new SegmentationParametersInterpolator(configControl);
			interpolator.LoadXmlStream(stream);

			return interpolator;
		}
	}
}
