/*
 * Enables visual styles, then shows the station list dialog modally.
 */
using System;
using System.Windows.Forms;

namespace RadioPlayer
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			new FormStations().ShowDialog();
		}
	}
}
