namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// How the areas that no paint stroke covers are filled. The order is the order of the choices
	/// in the configuration control; the first member is the default.
	/// </summary>
	public enum BackFill
	{
		/// <summary>
		/// The scene's background color.
		/// </summary>
		BackgroundColor,

		/// <summary>
		/// Black.
		/// </summary>
		Black,

		/// <summary>
		/// White.
		/// </summary>
		White,

		/// <summary>
		/// The rendered color image.
		/// </summary>
		ColorImage,

		/// <summary>
		/// The previous painted frame.
		/// </summary>
		PreviousFrame
	}
}
