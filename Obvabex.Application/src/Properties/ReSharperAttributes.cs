/*
 * Declares marker attributes with no behavior of their own: each class only derives from
 * System.Attribute, and the ones with constructors just store a string for whatever reads the
 * metadata. AttributeUsage on each limits where it may be applied, and the NotNull and CanBeNull
 * pair is itself applied to the parameters and properties of the other attributes in this
 * namespace.
 */
namespace Obvabex.Application.Properties
{
  /// <summary>
  /// CanBeNull and NotNull share the same target list, so either one can go on the same kinds of
  /// declarations.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Parameter | System.AttributeTargets.Delegate | System.AttributeTargets.GenericParameter)]
  public sealed class CanBeNullAttribute : System.Attribute
  {
  }

  [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Parameter | System.AttributeTargets.Delegate | System.AttributeTargets.GenericParameter)]
  public sealed class NotNullAttribute : System.Attribute
  {
  }

  /// <summary>
  /// The Item variants are limited to members and parameters that yield values, not to types or
  /// events.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.Delegate)]
  public sealed class ItemNotNullAttribute : System.Attribute
  {
  }

  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.Delegate)]
  public sealed class ItemCanBeNullAttribute : System.Attribute
  {
  }

  [System.AttributeUsage(System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Delegate)]
  public sealed class StringFormatMethodAttribute : System.Attribute
  {
    /// <summary>
    /// Stores the given name as it is; nothing checks it against a real parameter of the marked
    /// member.
    /// </summary>
    public StringFormatMethodAttribute(
      [Obvabex.Application.Properties.NotNull]
      string formatParameterName) => FormatParameterName = formatParameterName;

    [Obvabex.Application.Properties.NotNull]
    public string FormatParameterName { get; }
  }

  /// <summary>
  /// AllowMultiple lets one member carry several of these, each with its own Name.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Parameter, AllowMultiple = true)]
  public sealed class ValueProviderAttribute : System.Attribute
  {
    public ValueProviderAttribute([Obvabex.Application.Properties.NotNull] string name) => Name = name;

    [Obvabex.Application.Properties.NotNull]
    public string Name { get; }
  }

  [System.AttributeUsage(System.AttributeTargets.Parameter)]
  public sealed class InvokerParameterNameAttribute : System.Attribute
  {
  }


  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : System.Attribute
  {
    /// <summary>
    /// The parameterless form leaves ParameterName null, which is why that property is marked
    /// CanBeNull while the other constructor's argument is marked NotNull.
    /// </summary>
    public NotifyPropertyChangedInvocatorAttribute() { }
    public NotifyPropertyChangedInvocatorAttribute([Obvabex.Application.Properties.NotNull] string parameterName) => ParameterName = parameterName;

    [Obvabex.Application.Properties.CanBeNull]
    public string ParameterName { get; }
  }
}
