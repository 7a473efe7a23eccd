/*
 * Popup that asks the user to log in; its result tells the caller whether login succeeded (true)
 * or the user chose to register (false). Any login exception keeps it open, sets the view model's
 * LoginError flag and shows a localized toast.
 */
using CommunityToolkit.Maui.Views;
using Norlatia.Localization;
using Norlatia.Services;
using Norlatia.Services.Interfaces;
using RalbeVik.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace RalbeVik.Views;

public partial class Unathorized : Popup
{
  UnauthorizedViewModel _viewModel;
  private readonly IUserService _userService;

  public Unathorized()
  {
    InitializeComponent();
    _viewModel = MauiProgram.Services.GetService<UnauthorizedViewModel>();
    _userService = MauiProgram.Services.GetService<IUserService>();
    BindingContext = _viewModel;
  }


  async private void LoginBtn_Clicked(object sender, EventArgs e)
  {
    var userService = MauiProgram.Services.GetService<IUserService>();
    try
    {
      await userService.LoginAsync();
      // This line is reached only after LoginAsync completes without throwing.
      Close(true);
    }
    catch (Exception)
    {
      _viewModel.LoginError = true;
      await ToastService.ShowAlert(AppLocalization.GeneralError, true);
    }
  }

  async private void Register_Clicked(object sender, EventArgs e)
  {
    Close(false);
  }
}
