/*
 * Turns a translation key into a one-way binding on the indexer of the shared TranslationSource,
 * so text follows language changes. The base name comes from a ResourceManager attached to the
 * target or its templated parent, or a default. When the source lacks the combined path, no
 * binding is made and callers show the bare key.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Resources;
using Obvabex.Application.Properties;

namespace Obvabex.Application.Helpers;

public partial class ResExtension : MarkupExtension
{
    public string StringName { get; }
    public ResExtension(string stringName)
    {
        this.StringName = stringName;
    }

    /// <summary>
    /// A binding to the translated string, which follows language changes; the key itself when
    /// there is no entry for it.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // With no target service, the target is null and the default base name is used.
        var target = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject;
        return CreateBinding(target, StringName)?.ProvideValue(serviceProvider) ?? StringName;
    }

    private static ResourceManager GetResourceManager(object control)
    {
        if (control is DependencyObject depObj)
        {
            // Only a value set directly on this object counts.
            object value = depObj.ReadLocalValue(Translation.ResourceManagerProperty);
            if (value != DependencyProperty.UnsetValue)
            {
                if (value is ResourceManager resourceManager)
                {
                    TranslationSource.Instance.AddResourceManager(resourceManager);
                    return resourceManager;
                }
            }
        }

        return null;
    }

    public static Binding CreateBinding(object targetObject, string key)
    {
        string baseName = GetResourceManager(targetObject)?.BaseName ?? string.Empty;

        if (string.IsNullOrEmpty(baseName) && targetObject is FrameworkElement fe)
        {
            // Inside a control template the manager is often set on the templated control, so that
            // object is checked the same way.
            baseName = GetResourceManager(fe.TemplatedParent)?.BaseName ?? string.Empty;
        }

        // An empty name means neither object carried a manager.
        baseName = baseName == string.Empty ? "Obvabex.Translations.Resource" : baseName;

        // Base "Obvabex.Translations.Resource" and key "Save" give
        // "Obvabex.Translations.Resource.Save", read through the source's indexer.
        string path = $"{baseName}.{key}";
        // A missing path returns null rather than a binding that would only show its fallback.
        if (TranslationSource.Instance.ContainsKey(path))
        {
            Binding binding = new()
            {
                Mode = BindingMode.OneWay,
                Path = new PropertyPath($"[{path}]"),
                Source = TranslationSource.Instance,
                FallbackValue = key
            };
            return binding;
        }

        return null;
    }
}
