using CommunityToolkit.Maui.Views;
using Norlatia.Models.Requests;

using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Layouts;


namespace RalbeVik.Views;

public partial class PlayMatchSelectionPopup : Popup
{
}
