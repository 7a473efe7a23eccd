using System;
using System.Collections.Generic;
using System.Linq;
using RalbeVik.ViewModels;
using CommunityToolkit.Maui.Views;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Xaml;

namespace RalbeVik.Views;

[XamlFilePath("Views\\PlayMatchSelectionPopup.xaml")]
public partial class PlayMatchSelectionPopup : Popup
{
	/// <summary>
	/// Wires the popup to shared view models; nothing here unsubscribes from
	/// MatchSettings.PropertyChanged, so the settings object keeps this popup alive after it
	/// closes.
	/// </summary>
	public PlayMatchSelectionPopup(PopupViewModel popupViewModel, MatchViewModel matchViewModel, LoadingIndicatorPopup loadingIndicatorPopup)
	{
		InitializeComponent();
		
		// Any settings change rebuilds every setting view from scratch, resetting the container's
		// binding context first so new views bind to the current settings.
		void UpdateSettings(){
			SettingsContainer.BindingContext = matchViewModel.MatchSettings;
			SettingsContainer.Children.Clear();
			List<View> settingViews = GameSettingsExtensions.GetSettingsViews(matchViewModel.MatchSettings);
			foreach (View settingView in settingViews)
                SettingsContainer.Children.Add(settingView);
        }
        matchViewModel.MatchSettings.PropertyChanged += (_, _) => UpdateSettings();
        UpdateSettings();
		
        CloseButton.Command = popupViewModel.PlayMatchSelectionCloseCommand;
        UserSelection.ItemsSource = popupViewModel.PlayUsers;
        UserSelection.SelectionChanged += (_, _) => CheckStartButton();
        // Height follows screen size: screen height minus 220 density-scaled units, scaled by
        // 48/80.
        UserSelection.HeightRequest = Math.Round((DeviceDisplay.MainDisplayInfo.Height - DeviceDisplay.MainDisplayInfo.Density * 220))/ (1.0 * 80) * 48;

        void CheckStartButton(){
            PlayersPopup_Start.IsEnabled = UserSelection.SelectedItems.Count == 3;
        }

        // The popup closes before setup awaits, so the loading indicator is the only feedback
        // while the match is prepared.
        PlayersPopup_Start.Clicked += async (_, _) => { 
            popupViewModel.PlayMatchSelectionCloseCommand.Execute(null);
            
            loadingIndicatorPopup.ChildText = AppResource.GENERAL_LOADING;
            loadingIndicatorPopup.IsLoading = true;
            await matchViewModel.SetupMatch(UserSelection.SelectedItems.OfType<PopupUserViewModel>());
            loadingIndicatorPopup.IsLoading = false;
        };
    }
}
