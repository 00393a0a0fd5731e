/*
 * Buffering and projection choices; Perspective, listed first, is the default for a projection
 * field.
 */
using System;
using System.Windows.Forms;

namespace Fenlefen.OpenGLControls
{
	public enum DisplayBuffering { Single, Double };
	public enum DisplayProjection { Perspective, Orthographic };

}
