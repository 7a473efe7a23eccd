/*
 * Code-behind for a Community Toolkit popup whose layout comes entirely from its XAML.
 */
using CommunityToolkit.Maui.Views;

namespace RalbeVik.Views;

public partial class LoadingPopup : Popup
{
	public LoadingPopup()
	{
		InitializeComponent();
	}
}
