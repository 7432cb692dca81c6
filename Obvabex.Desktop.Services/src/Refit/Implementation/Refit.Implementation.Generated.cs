/*
 * Implements the Refit interface ILeanplumService by forwarding each call to Refit's request
 * builder with an HttpClient. A module initializer and a DynamicDependency attribute keep these
 * types and their members from being trimmed. The Preserve attribute marks members to keep with
 * the types that contain them.
 */
namespace Refit.Implementation
{
    /// <inheritdoc />
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Obvabex.Desktop.ServicesRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Generated
    {
        /// <summary>
        /// Runs when the module loads. Its body is empty, but its DynamicDependency attribute keeps
        /// all members of Generated.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize()
        {
        }

        /// <summary>
        /// Refit's implementation of ILeanplumService: every request is built and sent by the
        /// request builder over Client.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Obvabex.Desktop.ServicesRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class ObvabexDesktopServicesInterfacesILeanplumService : Obvabex.Desktop.Services.Interfaces.ILeanplumService
        {
            /// <summary>
            /// Supplies the function that performs the HTTP call for each interface method.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            /// <summary>
            /// The HttpClient that every request of this instance is sent through.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Both the client and the request builder come from the caller.
            /// </summary>
            public ObvabexDesktopServicesInterfacesILeanplumService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Looks up the request function for "GetVars", which has no parameters and no generic
            /// type arguments. It calls that function with Client and an empty argument array, then
            /// awaits the result cast to the interface's return type.
            /// </summary>
            public async global::System.Threading.Tasks.Task<ApiResponse<global::Obvabex.Desktop.Services.Models.LeanplumResponse<global::Obvabex.Desktop.Services.Models.LeanplumVars>>> GetVars()
            {
                var arguments = global::System.Array.Empty<object>();
                return await ((global::System.Threading.Tasks.Task<ApiResponse<global::Obvabex.Desktop.Services.Models.LeanplumResponse<global::Obvabex.Desktop.Services.Models.LeanplumVars>>>)requestBuilder.BuildRestResultFuncForMethod("GetVars", global::System.Array.Empty<global::System.Type>())(Client, arguments)).ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore

#pragma warning restore
#nullable restore
#pragma warning restore CS1591
#pragma warning restore 0105
namespace Obvabex.Desktop.ServicesRefitInternalGenerated
{
    /// <summary>
    /// A custom attribute marking a member to be preserved together with its encompassing types.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Indicates whether to preserve the target and all its members.
        /// </summary>
        public bool AllMembers;

        /// <summary>
        /// Indicates whether to preserve the target as a conditional dependency.
        /// </summary>
        public bool Conditional;

        /// <summary>
        /// Both AllMembers and Conditional stay false unless they are set in the attribute usage.
        /// </summary>
        public PreserveAttribute()
        {
        }
    }
}
