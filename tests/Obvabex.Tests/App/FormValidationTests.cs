/*
 * Checks how the form models report their state. Field errors stay empty until EnableValidation
 * and hide again after DisableValidation, while IsValid reflects the values regardless. Changing a
 * password raises change notifications for the properties derived from it.
 */
using System.Security;
using Obvabex.Application.Models;
using Obvabex.Translations;
using Xunit;

namespace Obvabex.Tests.App;

public class FormValidationTests {
    [Fact]
    public void Errors_ShowOnlyAfterEnableValidation_AndIsValidFollowsThem() {
        var form = new FeedbackInfo { Email = "not-an-email" };

        // Before EnableValidation the indexer hides the error for the bad email, but IsValid on
        // the next line is already false, so IsValid does not depend on errors being shown.
        Assert.Equal(string.Empty, form[nameof(FeedbackInfo.Email)]);
        Assert.False(form.IsValid);

        form.EnableValidation();
        Assert.Equal(Resource.Validation_EmailInvalid, form[nameof(FeedbackInfo.Email)]);
        Assert.Equal(Resource.Validation_FieldRequired, form[nameof(FeedbackInfo.Text)]);

        form.Email = "me@example.com";
        form.Text = "Hello";
        Assert.Equal(string.Empty, form[nameof(FeedbackInfo.Email)]);
        Assert.Equal(string.Empty, form[nameof(FeedbackInfo.Text)]);
        Assert.True(form.IsValid);

        // After DisableValidation an empty email shows no error again, although Email is now
        // invalid.
        form.DisableValidation();
        form.Email = "";
        Assert.Equal(string.Empty, form[nameof(FeedbackInfo.Email)]);
    }

    [Fact]
    public void ChangingAProperty_RaisesTheOnesThatDependOnIt() {
        var form = new RegisterModel();
        var raised = new List<string>();
        form.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Assigning a new SecureString, even an empty one, is enough to raise change events for
        // both derived properties.
        form.Password = new SecureString();

        Assert.Contains(nameof(RegisterModel.HasMinLength), raised);
        Assert.Contains(nameof(RegisterModel.PasswordStrength), raised);
    }
}
