/*
 * Looks up localized strings by "BaseName.Key" across the registered ResourceManagers for one
 * current culture, and notifies bindings when that culture changes. AddResourceManager registers
 * each manager once under its BaseName. The indexer splits a key at its last dot, asks the
 * matching manager, and falls back to the key itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using Obvabex.Application.Properties;

namespace Obvabex.Application.Properties;
public class TranslationSource : INotifyPropertyChanged
{
    public static TranslationSource Instance { get; } = new TranslationSource();
    private readonly Dictionary<string, ResourceManager> _resourceManagerDictionary = new Dictionary<string, ResourceManager>();

    /// <summary>
    /// MyLanguage is read once, when Instance is created.
    /// </summary>
    private CultureInfo _currentCulture = new CultureInfo(MyLanguage);

    public string this[string key]
    {
        get
        {
            var tuple = SplitName(key);
            string translation = null;

            if (_resourceManagerDictionary.ContainsKey(tuple.Item1))
            {
                translation = _resourceManagerDictionary[tuple.Item1].GetString(tuple.Item2, _currentCulture);
            }

            // An unregistered base name and a missing entry both return the key unchanged.
            return translation ?? key;
        }
    }

    public bool ContainsKey(string key)
    {
        var tuple = SplitName(key);
        // Unlike the indexer, this treats an empty translation as missing.
        return _resourceManagerDictionary.ContainsKey(tuple.Item1) && !string.IsNullOrEmpty(_resourceManagerDictionary[tuple.Item1].GetString(tuple.Item2, _currentCulture));
    }

    public static string MyLanguage
    {
        get
        {
            var overrideLanguage = Settings.Default.MyLanguage;
            return !string.IsNullOrEmpty(overrideLanguage)
                ? overrideLanguage
                : FindCurrentUICulture();
        }
    }

    private static string FindCurrentUICulture()
    {
        string[] supportedLanguages =
        {
            "en","ar","zh-CN","zh-TW","da","nl","fr","de","hi-IN","id","it","ja","ko","ms-MY","nb","pl","pt-BR","ru","es","sv","th","tr","uk","vi"
        };
        var currentLanguage = CultureInfo.CurrentUICulture.Name;
        // The first supported prefix wins: "de-DE" gives "de" and "zh-TW" gives "zh-TW", while
        // "pt-PT" matches nothing and falls back to "en".
        return supportedLanguages.FirstOrDefault(x => currentLanguage.StartsWith(x)) ?? "en";
    }

    public CultureInfo CurrentCulture
    {
        get { return _currentCulture; }
        set
        {
            if (Equals(_currentCulture, value)) return;

            _currentCulture = value;
            Thread.CurrentThread.CurrentUICulture = value;

            // An empty property name tells WPF that every property changed, so all indexer
            // bindings re-read their text.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void AddResourceManager(ResourceManager resourceManager)
    {
        // A second manager with the same BaseName is ignored.
        if (!_resourceManagerDictionary.ContainsKey(resourceManager.BaseName))
        {
            _resourceManagerDictionary.Add(resourceManager.BaseName, resourceManager);
        }
    }

    public static Tuple<string, string> SplitName(string local)
    {
        // Splits at the last dot, so "Strings.Resource.Title" gives base "Strings.Resource" and
        // name "Title". A key with no dot makes Substring throw.
        var lastIndex = local.LastIndexOf(".", StringComparison.Ordinal);
        return new Tuple<string, string>(local.Substring(0, lastIndex), local.Substring(lastIndex + 1));
    }
}
