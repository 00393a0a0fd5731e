using System;
using Fenlefen.Utilities.Colors;

/// <summary>
/// Additional attributes associated with elements of a scene.
/// </summary>
[Serializable]
public class SceneTraits
{
	/// <summary>
	/// The importance of the background, in [0, 1]. Defaults to 0.
	/// </summary>
	public float BackgroundImportance;

	/// <summary>
	/// Contour modes of the elements. Maps element IDs to contour modes.
	/// </summary>
	public ContourMode[] ContourModes;

	/// <summary>
	/// Groups of the elements. Maps element IDs to group IDs.
	/// </summary>
	public int[] Groups;

	/// <summary>
	/// Importances of the elements, all in [0, 1]. Maps element IDs to importance values.
	/// </summary>
	public float[] Importances;

	/// <summary>
	/// Creates an empty SceneTraits instance.
	/// </summary>
	public SceneTraits()
	{

	}

	/// <summary>
	/// Creates a SceneTraits instance.
	/// </summary>
	/// <param name="elementCount">The number of elements.</param>
	public SceneTraits(int elementCount)
	{
		// All three arrays are indexed by element ID and must share this length.
		this.ContourModes = new ContourMode[elementCount];
		this.Groups = new int[elementCount];
		this.Importances = new float[elementCount];
		for (int i = 0; i < Importances.Length; i++)
		{
			Importances[i] = 1;
		}
	}
}
