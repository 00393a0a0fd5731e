namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Colors every pixel by the group of the scene element it shows, so that elements of one
	/// group share a color. The background is the elements style's checkerboard.
	/// </summary>
	class GroupsStyle : ElementsStyle
	{
		private SceneTraits sceneTraits;

		public GroupsStyle(SceneTraits sceneTraits)
		{
			this.sceneTraits = sceneTraits;
		}

		protected override int ColorIndex(int id)
		{
			return sceneTraits.Groups[id];
		}
	}
}
