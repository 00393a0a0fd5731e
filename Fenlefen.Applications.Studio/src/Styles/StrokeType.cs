namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Kind of a paint stroke, decided from its seed point.
	/// </summary>
	enum StrokeType
	{
		/// <summary>
		/// The seed lies farther than the boundary distance from a segment boundary.
		/// </summary>
		Interior,

		/// <summary>
		/// The seed lies within the boundary distance of a segment boundary.
		/// </summary>
		Boundary,

		/// <summary>
		/// The stroke cannot be drawn.
		/// </summary>
		Unusable
	}
}
