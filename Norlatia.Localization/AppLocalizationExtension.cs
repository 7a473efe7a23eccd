namespace Norlatia.Localization;

/// <summary>
/// XAML markup extension for <c>{resources:AppLocalization Key}</c>: the localized string of Key.
/// </summary>
[ContentProperty(nameof(Key))]
public class AppLocalizationExtension : IMarkupExtension<string>
{
    public string Key { get; set; } = "";

    public string ProvideValue(IServiceProvider serviceProvider) => AppLocalization.ResourceManager.GetString(Key, AppLocalization.Culture) ?? Key;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
