namespace RalbeVik.Views
{
    public partial class PlayerDetailView : BasePage
    {
    }
}
