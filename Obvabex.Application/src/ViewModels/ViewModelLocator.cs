/*
 * Exposes view models as properties, resolving each one from App.ServiceProvider once, when the
 * locator is constructed. App.ServiceProvider must therefore be built before any locator instance
 * is created.
 */
using Microsoft.Extensions.DependencyInjection;
using Obvabex.Application.Helpers;

namespace Obvabex.Application.ViewModels;

public class ViewModelLocator : GalaSoft.MvvmLight.ViewModelBase
{
    /// <summary>
    /// GetRequiredService throws if the type is not registered, so a missing registration makes
    /// constructing the locator fail.
    /// </summary>
    public MainViewModel MainViewModel { get; } = App.ServiceProvider.GetRequiredService<MainViewModel>();

    public AccountViewModel AccountViewModel { get; } = App.ServiceProvider.GetRequiredService<AccountViewModel>();

    public ProcessingViewModel ProcessingViewModel { get; } = App.ServiceProvider.GetRequiredService<ProcessingViewModel>();

    public OpenProtectedFileViewModel OpenProtectedFileViewModel { get; } = App.ServiceProvider.GetRequiredService<OpenProtectedFileViewModel>();

    public LanguageSelectorViewModel LanguageSelectorViewModel { get; } = App.ServiceProvider.GetRequiredService<LanguageSelectorViewModel>();

    public Modules.Surveys.NpsViewModel NpsViewModel { get; } = App.ServiceProvider.GetRequiredService<Modules.Surveys.NpsViewModel>();

    /// <summary>
    /// This one and the next go through InjectionExtensions.CreateInstance rather than the
    /// container's own resolution used above.
    /// </summary>
    public HelpViewModel HelpViewModel { get; } = InjectionExtensions.CreateInstance<HelpViewModel>(App.ServiceProvider);

    public DefaultReaderViewModel DefaultReaderViewModel { get; } = InjectionExtensions.CreateInstance<DefaultReaderViewModel>(App.ServiceProvider);
}
