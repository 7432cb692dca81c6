using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace Obvabex.Application.Helpers;

/// <summary>
/// Base of the forms: reports the errors of ValidateProperty through IDataErrorInfo, but only
/// once EnableValidation has been called, and keeps the set of invalid properties for IsValid.
/// </summary>
public abstract class FormValidation : ObservableObject, IDataErrorInfo
{
    private readonly Dictionary<string, List<string>> _validationDependencies = new();
    private bool _isValidationEnabled;

    protected ICollection<string> InvalidProperties { get; } = new HashSet<string>();

    protected FormValidation()
    {
        // This virtual call runs before a subclass's constructor body, so an override must not
        // rely on the subclass's fields.
        AddInvalidProperties();
    }

    public bool IsValid => InvalidProperties.Count == 0;

    public string Error => string.Empty;

    public string this[string columnName]
    {
        get
        {
            // Before EnableValidation no field shows an error, and InvalidProperties keeps its
            // initial set.
            if (!_isValidationEnabled)
            {
                return string.Empty;
            }

            var message = ValidateProperty(columnName) ?? string.Empty;
            // changed is true only when the property enters or leaves the invalid set, so IsValid
            // is raised only on a real change.
            var changed = string.IsNullOrEmpty(message)
                ? InvalidProperties.Remove(columnName)
                : AddInvalidProperty(columnName);
            if (changed)
            {
                RaisePropertyChanged(nameof(IsValid));
            }

            return message;
        }
    }

    public void EnableValidation()
    {
        _isValidationEnabled = true;
        // An empty name tells bindings that every property changed, so every field is validated
        // again.
        RaisePropertyChanged(string.Empty);
    }

    public void DisableValidation()
    {
        _isValidationEnabled = false;
        InvalidProperties.Clear();
        // Refilling the initial set makes the form start out as invalid as a new one would.
        AddInvalidProperties();
        RaisePropertyChanged(string.Empty);
    }

    /// <summary>
    /// A change of property also raises dependsOn, so that its validation runs again.
    /// </summary>
    protected void AddValidationDependency(string property, string dependsOn)
    {
        if (!_validationDependencies.TryGetValue(property, out var dependencies))
        {
            _validationDependencies[property] = dependencies = new List<string>();
        }

        dependencies.Add(dependsOn);
    }

    public override void RaisePropertyChanged(string propertyName = null)
    {
        base.RaisePropertyChanged(propertyName);

        // Dependencies go only one level deep, because a dependent is raised through base and its
        // own dependencies are not raised.
        if (propertyName != null && _validationDependencies.TryGetValue(propertyName, out var dependencies))
        {
            foreach (var dependency in dependencies)
            {
                base.RaisePropertyChanged(dependency);
            }
        }
    }

    protected virtual void AddInvalidProperties()
    {
    }

    protected virtual string ValidateProperty(string propertyName)
    {
        return string.Empty;
    }

    private bool AddInvalidProperty(string propertyName)
    {
        if (InvalidProperties.Contains(propertyName))
        {
            return false;
        }

        InvalidProperties.Add(propertyName);
        return true;
    }
}
