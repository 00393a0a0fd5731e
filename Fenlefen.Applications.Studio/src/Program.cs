using System;
using System.Windows.Forms;

namespace Fenlefen.Applications.Studio
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Must run before any window is created so controls use visual styles.
			Application.EnableVisualStyles();
			Application.Run(new ViewerForm());
		}
	}
}
