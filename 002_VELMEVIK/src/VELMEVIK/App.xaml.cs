using System.Windows;

namespace VELMEVIK
{
	/// <summary>
	/// The program's start.
	/// </summary>
	public partial class App : Application
	{
	}
}
