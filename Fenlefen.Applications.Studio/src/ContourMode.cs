/// <summary>
/// How the contours of a scene element are found. Stored per element in the scene traits file;
/// the first member is the default for every element of a newly written traits file.
/// </summary>
public enum ContourMode
{
	/// <summary>
	/// Contours are the zero crossings of the dot product of view direction and vertex normal,
	/// for smooth surfaces.
	/// </summary>
	Smooth,

	/// <summary>
	/// Contours are the mesh edges between a front-facing and a back-facing face, for faceted
	/// surfaces.
	/// </summary>
	Edge
}
