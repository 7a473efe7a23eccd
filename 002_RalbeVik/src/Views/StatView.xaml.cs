using Norlatia.Localization;
using Norlatia.Services;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

public partial class StatView : BasePage
{
    /// <summary>
    /// Bindings resolve against a BindingContext this constructor never sets.
    /// </summary>
    public StatView()
    {
        InitializeComponent();
    }
}
