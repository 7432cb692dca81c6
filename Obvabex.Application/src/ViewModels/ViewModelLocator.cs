using Microsoft.Extensions.DependencyInjection;
using Obvabex.Application.Helpers;

namespace Obvabex.Application.ViewModels;

/// <summary>
/// Each property is resolved once, when the locator itself is constructed, so App.ServiceProvider
/// must already be built before any XAML creates this locator.
/// </summary>
public class ViewModelLocator : GalaSoft.MvvmLight.ViewModelBase
{
    /// <summary>
    /// GetRequiredService throws when the type is not registered, so every view model resolved this
    /// way must be registered in the container.
    /// </summary>
    public MainViewModel MainViewModel { get; } = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<MainViewModel>(App.ServiceProvider);

    public AccountViewModel AccountViewModel { get; } = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AccountViewModel>(App.ServiceProvider);

    public ProcessingViewModel ProcessingViewModel { get; } = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<ProcessingViewModel>(App.ServiceProvider);

    public OpenProtectedFileViewModel OpenProtectedFileViewModel { get; } = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<OpenProtectedFileViewModel>(App.ServiceProvider);

    public LanguageSelectorViewModel LanguageSelectorViewModel { get; } = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<LanguageSelectorViewModel>(App.ServiceProvider);

    public Modules.Surveys.NpsViewModel NpsViewModel { get; } = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<Modules.Surveys.NpsViewModel>(App.ServiceProvider);

    /// <summary>
    /// These two are built through InjectionExtensions.CreateInstance rather than taken from the
    /// container, so they need not be registered themselves.
    /// </summary>
    public HelpViewModel HelpViewModel { get; } = InjectionExtensions.CreateInstance<HelpViewModel>(App.ServiceProvider);

    public DefaultReaderViewModel DefaultReaderViewModel { get; } = InjectionExtensions.CreateInstance<DefaultReaderViewModel>(App.ServiceProvider);
}
