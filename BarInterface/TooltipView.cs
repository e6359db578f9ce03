using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// The view that the bar shows in a small window when a group's name is clicked.
	/// </summary>
	public abstract class TooltipView : UserControl
	{
		public abstract void Maximise();
	}
}
