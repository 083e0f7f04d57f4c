using System;
using System.Windows.Forms;

namespace Water
{
	/// <summary>
	/// Starts the water ripples form.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Rain.Main());
		}
	}
}
