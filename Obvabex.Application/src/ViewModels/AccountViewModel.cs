/*
 * Handles every account action of the account dialogs: sign-up, password login, Google and
 * Facebook login, Apple login, two-factor verification, logout, upgrade and resending the
 * verification email. Each sign-in command hands its service call to LoginWrapper. LoginWrapper
 * sets LoginStatus, runs the call, raises the authentication change and tracks the outcome. It
 * then either continues into Upgrade or closes the child window. LoginStatus drives CanExecute for
 * the sign-up, password and two-factor commands, so those stay disabled while an attempt is
 * Processing. _externalTokenSource and _mustUpgrade are shared across flows: one cancels a pending
 * browser-based flow, the other carries upgrade intent from the upgrade entry points through to a
 * successful sign-in.
 */
using AsyncAwaitBestPractices.MVVM;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Extensions.Logging;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Auth.Services;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Tracking;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Translations;
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Obvabex.Application.Helpers;

namespace Obvabex.Application.ViewModels
{
    public class AccountViewModel : ContextViewModelBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ISessionService _sessionService;
        private readonly IProService _proService;
        private readonly IUtilitiesService _utilitiesService;
        private readonly ILogger<AccountViewModel> _logger;

        /// <summary>
        /// Cancels whichever upgrade or Google/Facebook flow is pending. Upgrade and those two
        /// logins cancel the old source and create a new one. Close, sign-up and password login
        /// only cancel it.
        /// </summary>
        private CancellationTokenSource _externalTokenSource;

        /// <summary>
        /// Set by Upgrade (when signed out) and by LoginFromUpgrade. After a successful sign-in,
        /// LoginWrapper reads it to decide whether to go on to Upgrade. Close clears it.
        /// </summary>
        private bool _mustUpgrade;

        private LoginModel _loginModel;
        public LoginModel LoginModel
        {
            // Created lazily, so bindings never read null. Creating it in the getter raises no
            // change notification; only the setter does.
            get => _loginModel ?? (_loginModel = new LoginModel());
            set => Set(ref _loginModel, value);
        }

        private RegisterModel _registerModel;
        public RegisterModel RegisterModel
        {
            get => _registerModel ?? (_registerModel = new RegisterModel());
            set => Set(ref _registerModel, value);
        }

        private TwoFactorAuthModel _twoFactorModel;
        public TwoFactorAuthModel TwoFactorModel
        {
            get => _twoFactorModel ?? (_twoFactorModel = new TwoFactorAuthModel());
            set => Set(ref _twoFactorModel, value);
        }

        private UpsellModel _upsellModel;
        public UpsellModel UpsellModel
        {
            get => _upsellModel ?? (_upsellModel = new UpsellModel());
            set => Set(ref _upsellModel, value);
        }

        public AccountViewModel(
            ITrackingService trackingService,
            ISessionService sessionService,
            IModalService modalService,
            IAuthenticationService authenticationService,
            IUtilitiesService utilitiesService,
            ILogger<AccountViewModel> logger,
            IProService proService) : base(sessionService, trackingService, modalService)
        {
            _authenticationService = authenticationService;
            _sessionService = sessionService;
            _logger = logger;
            _proService = proService;
            _utilitiesService = utilitiesService;

            // Context-specific command-handlers ------------------------------------------------
            ResendVerificationEmailCommand = new AsyncCommand(ResendVerificationEmail);
            UpgradeCommand = new AsyncCommand(Upgrade);

            RegisterCommand = new RelayCommand(Register);
            LoginCommand = new RelayCommand(Login);
            LoginFromUpgradeCommand = new RelayCommand(LoginFromUpgrade);
            LogoutCommand = new AsyncCommand(Logout);

            SignUpCommand = new AsyncCommand(SignUpAsync, CanExecute);
            LoginWithPasswordCommand = new AsyncCommand(LoginWithPasswordAsync, CanExecute);
            LoginWithGoogleCommand = new AsyncCommand(LoginWithGoogle);
            LoginWithFacebookCommand = new AsyncCommand(LoginWithFacebook);
            LoginWithAppleCommand = new AsyncCommand(LoginWithApple);
            VerifyTwoFactorCommand = new AsyncCommand(VerifyTwoFactorAsync, CanExecute);
            CloseCommand = new RelayCommand(Close);

            // Seeded here; later AuthenticationChanged messages refresh it.
            UpsellModel.IsAuthenticated = sessionService.IsAuthenticated;
            // Subscribes to every bool notification on the default messenger. The handler ignores
            // all types except AuthenticationChanged.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification<bool>>(this, NotificationMessageReceived);
        }

        private void NotificationMessageReceived(MessengerNotification<bool> notificationMessage)
        {
            if (notificationMessage.Type == MessengerEnum.AuthenticationChanged)
            {
                UpsellModel.IsAuthenticated = Context.IsAuthenticated;
            }
        }

        /// <summary>
        /// The format argument is the literal "7".
        /// </summary>
        public string Upsell_StartTrial => string.Format(Resource.Upsell_StartTrial, "7");

        /// <summary>
        /// Computed rather than stored, so it only updates when something raises its name. Logout
        /// and LoginWrapper both do this in their finally blocks.
        /// </summary>
        public string EmailConfirmationText => !Context.IsAuthenticated ? string.Empty : string.Format(Resource.Banner_VerifyEmail_Text, Context.Email);

        public RelayCommand CloseCommand { get; }
        private void Close()
        {
            // Clearing the upgrade intent stops a later sign-in in the same view model from
            // jumping to payment. Cancelling the token stops a pending external flow.
            _mustUpgrade = false;
            _externalTokenSource?.Cancel();
            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
        }

        public AsyncCommand UpgradeCommand { get; }
        private async Task Upgrade()
        {
            // The old flow is cancelled and a fresh token created, but only the branch without
            // WebView2 uses the token.
            _externalTokenSource?.Cancel();
            _externalTokenSource = new CancellationTokenSource();

            // Tracked before branching, with the current authentication flag, so both paths record
            // the click.
            TrackEventAsyncCommand.Execute(Event.User.Upgrade(Context.IsAuthenticated));

            if (Context.IsAuthenticated)
            {
                // With WebView2 the payment page opens as an in-app modal. Otherwise the child
                // window is closed, the redirect call is awaited, and then session state is
                // refreshed so the session picks up any change in account status.
                if (PlatformHelper.IsWebView2Available())
                {
                    ModalService.Open(null, this, Modal.Payment, "upgrade");
                }
                else
                {
                    MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
                    await _authenticationService.RedirectToPaymentAsync(_externalTokenSource.Token);
                    await _sessionService.UpdateAuthenticationStateAsync();
                }
            }
            else
            {
                // Signed-out users are sent to register first. The flag makes LoginWrapper call
                // Upgrade again after a successful sign-in, as long as the user is then
                // authenticated and not pro.
                _mustUpgrade = true;
                ModalService.Open(null, this, Modal.Register, "upgrade");
            }
        }

        public RelayCommand RegisterCommand { get; }
        private void Register()
        {
            ModalService.Open(null, this, Modal.Register, "login");
        }

        public RelayCommand LoginCommand { get; }
        private void Login()
        {
            ModalService.Open(null, this, Modal.Login, "register");
        }

        public RelayCommand LoginFromUpgradeCommand { get; }
        private void LoginFromUpgrade()
        {
            // Same upgrade intent as the signed-out path of Upgrade, but it opens the login modal
            // instead of register.
            _mustUpgrade = true;
            ModalService.Open(null, this, Modal.Login, "upgrade");
        }

        public AsyncCommand LogoutCommand { get; }
        /// <summary>
        /// Network and HTTP errors are rethrown with their own message. Any other exception is
        /// wrapped with the generic authentication-failed resource text. Tracking only happens
        /// after a successful logout, because a thrown exception leaves the method after the
        /// finally block.
        /// </summary>
        private async Task Logout()
        {
            try
            {
                LogoutStatus = ButtonStatusEnum.Processing;
                await _authenticationService.Logout();
                LogoutStatus = ButtonStatusEnum.Success;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Logout has failed");
                if (e is NetworkErrorException or HttpHandlerException)
                {
                    throw new UserMessageException(e.Message);
                }

                throw new UserMessageException(Resource.AuthenticationFailed_GenericError, "Logout has failed", e);
            }
            finally
            {
                // Runs whether or not logout succeeded. It resets both button states, announces
                // the auth change, and re-queries all six sign-in commands, since None matches
                // none of them. It then refreshes the email banner text and closes the window.
                LoginStatus = ButtonStatusEnum.Ready;
                LogoutStatus = ButtonStatusEnum.Ready;
                Context.RaiseAuthenticationStatusChanged();
                UpdateLoginButtonStates(LoginStrategyEnum.None);
                RaisePropertyChanged(nameof(EmailConfirmationText));
                MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
            }

            TrackEventAsyncCommand.Execute(Event.User.LoggedOut());
        }

        private ButtonStatusEnum _loginStatus = ButtonStatusEnum.Ready;
        public ButtonStatusEnum LoginStatus
        {
            get => _loginStatus;
            set => Set(ref _loginStatus, value);
        }

        private ButtonStatusEnum _logoutStatus = ButtonStatusEnum.Ready;
        public ButtonStatusEnum LogoutStatus
        {
            get => _logoutStatus;
            set => Set(ref _logoutStatus, value);
        }

        /// <summary>
        /// Only Ready allows execution. Processing and Success both disable the gated commands
        /// until a state reset and UpdateLoginButtonStates re-query them.
        /// </summary>
        private bool CanExecute(object arg) => LoginStatus == ButtonStatusEnum.Ready;

        public IAsyncCommand SignUpCommand { get; }
        private async Task SignUpAsync()
        {
            // An invalid form returns silently, without touching LoginStatus or cancelling
            // anything.
            if (!RegisterModel.IsValid) { return; }

            // Cancels a pending external flow without creating a replacement source.
            _externalTokenSource?.Cancel();
            await LoginWrapper(() => _authenticationService.SignUpAsync(RegisterModel.Email, RegisterModel.UnsecurePassword), LoginStrategyEnum.Register);
        }

        public IAsyncCommand LoginWithPasswordCommand { get; }
        private async Task LoginWithPasswordAsync()
        {
            if (!LoginModel.IsValid) { return; }

            _externalTokenSource?.Cancel();
            // TwoFactorRequiredException is handled inside the lambda. It stores the email and
            // token from the exception for VerifyTwoFactorAsync, clears the old code, resets the
            // button and opens the two-factor modal.
            await LoginWrapper(async () =>
            {
                try
                {
                    await _authenticationService.LoginWithPasswordAsync(LoginModel.Email, LoginModel.UnsecurePassword);
                }
                catch (TwoFactorRequiredException e)
                {
                    TwoFactorModel.VerificationCode = string.Empty;
                    TwoFactorModel.Email = e.Email;
                    TwoFactorModel.Token = e.Token;
                    LoginStatus = ButtonStatusEnum.Ready;

                    ModalService.Open(null, this, Modal.TwoFactorAuth, "two-factor auth");
                    // Turning the exception into OperationCanceledException sends it to
                    // LoginWrapper's cancel branch. That branch only resets LoginStatus: no
                    // failure tracking, no user message and no window close.
                    throw new OperationCanceledException("Two-factor authentication required");
                }
            }, LoginStrategyEnum.Password);
        }

        public IAsyncCommand LoginWithGoogleCommand { get; }
        private async Task LoginWithGoogle()
        {
            _externalTokenSource?.Cancel();
            _externalTokenSource = new CancellationTokenSource();
            // The lambda reads the token when LoginWrapper invokes it. A later Google or Facebook
            // click, an Upgrade or a Close cancels this source.
            await LoginWrapper(() =>  _authenticationService.LoginWithExternalProviderAsync("google", _externalTokenSource.Token), LoginStrategyEnum.Google);
        }

        public IAsyncCommand LoginWithFacebookCommand { get; }
        private async Task LoginWithFacebook()
        {
            _externalTokenSource?.Cancel();
            _externalTokenSource = new CancellationTokenSource();
            await LoginWrapper(() => _authenticationService.LoginWithExternalProviderAsync("facebook", _externalTokenSource.Token), LoginStrategyEnum.Facebook);
        }

        public IAsyncCommand LoginWithAppleCommand { get; }
        private async Task LoginWithApple()
        {
            // Apple login gets no token and does not cancel a pending external flow.
            await LoginWrapper(() => _authenticationService.LoginWithAppleAsync(), LoginStrategyEnum.Apple);
        }

        public IAsyncCommand VerifyTwoFactorCommand { get; }
        private async Task VerifyTwoFactorAsync()
        {
            // Uses the email and token captured when password login raised
            // TwoFactorRequiredException, plus the code the user typed.
            await LoginWrapper(() => _authenticationService.LoginWithTwoFactorAsync(TwoFactorModel.Email, TwoFactorModel.Token, TwoFactorModel.VerificationCode), LoginStrategyEnum.TwoFactor);
        }

        /// <summary>
        /// Shared pipeline for every sign-in command. The strategy picks which tracking event is
        /// sent and which command UpdateLoginButtonStates skips. Exceptions thrown by a chained
        /// Upgrade call are caught here too, so they are tracked as a failed login.
        /// </summary>
        private async Task LoginWrapper(Func<Task> signinFunc, LoginStrategyEnum eventStrategy)
        {
            try
            {
                LoginStatus = ButtonStatusEnum.Processing;
                UpdateLoginButtonStates(eventStrategy);
                // Closes the toast window, addressed with the view model of the last active
                // window. The sender is null when there is no active window.
                MessengerInstance.Send(new MessengerNotification(MultipleWindowManager.Current.LastActiveWindow?.ViewModel, MessengerEnum.CloseToastWindow));

                await signinFunc.Invoke();

                LoginStatus = ButtonStatusEnum.Success;
                // Raised before the upgrade check so the Context values read below reflect the new
                // sign-in.
                Context.RaiseAuthenticationStatusChanged();

                if (eventStrategy == LoginStrategyEnum.Register)
                {
                    TrackEventAsyncCommand.Execute(Event.User.SignedUp(false, ""));
                }
                else
                {
                    // Non-register strategies are tracked by their lowercased enum name; for
                    // example, LoginStrategyEnum.Google is sent as "google".
                    TrackEventAsyncCommand.Execute(Event.User.LoggedIn(eventStrategy.ToString().ToLowerInvariant(), false, ""));
                }

                // Continues into payment only when the user came from an upgrade path and is now
                // signed in without pro. In every other case the dialog simply closes.
                if (_mustUpgrade && Context.IsAuthenticated && !Context.IsProUser)
                {
                    await Upgrade();
                }
                else
                {
                    MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including the two-factor hand-off, is treated as a quiet return to
                // Ready.
                LoginStatus = ButtonStatusEnum.Ready;
            }
            catch (Exception e)
            {
                // The error is logged and tracked with its message before being mapped to an
                // exception for the user.
                LoginStatus = ButtonStatusEnum.Ready;
                _logger.LogError(e, "Login has failed");

                if (eventStrategy == LoginStrategyEnum.Register)
                {
                    TrackEventAsyncCommand.Execute(Event.User.SignedUp(true, e.Message));
                }
                else
                {
                    TrackEventAsyncCommand.Execute(Event.User.LoggedIn(eventStrategy.ToString().ToLowerInvariant(), true, e.Message));
                }

                if (e is NetworkErrorException or HttpHandlerException)
                {
                    throw new UserMessageException(e.Message);
                }

                // TwoFactorRequiredException is rethrown unchanged, so it is not turned into the
                // generic authentication message.
                if (e is TwoFactorRequiredException)
                {
                    throw;
                }

                throw new UserMessageException(Resource.AuthenticationFailed_GenericError, "Login has failed", e);
            }
            finally
            {
                // Runs on every outcome, so the commands re-query CanExecute and the banner text
                // refreshes after success, cancel or failure.
                UpdateLoginButtonStates(eventStrategy);
                RaisePropertyChanged(nameof(EmailConfirmationText));
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged on every sign-in command except the one matching the strategy.
        /// For example, Password re-queries the other five, and None re-queries all six.
        /// </summary>
        private void UpdateLoginButtonStates(LoginStrategyEnum loginStrategy)
        {
            if (loginStrategy != LoginStrategyEnum.Register) { SignUpCommand.RaiseCanExecuteChanged(); }
            if (loginStrategy != LoginStrategyEnum.Password) { LoginWithPasswordCommand.RaiseCanExecuteChanged(); }
            if (loginStrategy != LoginStrategyEnum.Google) { LoginWithGoogleCommand.RaiseCanExecuteChanged(); }
            if (loginStrategy != LoginStrategyEnum.Facebook) { LoginWithFacebookCommand.RaiseCanExecuteChanged();}
            if (loginStrategy != LoginStrategyEnum.Apple) { LoginWithAppleCommand.RaiseCanExecuteChanged(); }
            if (loginStrategy != LoginStrategyEnum.TwoFactor) { VerifyTwoFactorCommand.RaiseCanExecuteChanged(); }
        }

        public IAsyncCommand ResendVerificationEmailCommand { get; }
        /// <summary>
        /// On success a one-line success toast is shown. On failure both button states are reset,
        /// the auth change is raised and all commands are re-queried before the exception is
        /// rethrown.
        /// </summary>
        private async Task ResendVerificationEmail()
        {
            try
            {
                await _proService.ResendVerificationEmailAsync();
                new ToastModel
                {
                    ParagraphText = Resource.ResendEmail_ToastSuccessful,
                    ToastType = ToastTypeEnum.OneLine | ToastTypeEnum.Success,
                }.Show();
            }
            catch (Exception)
            {
                LoginStatus = ButtonStatusEnum.Ready;
                LogoutStatus = ButtonStatusEnum.Ready;
                Context.RaiseAuthenticationStatusChanged();
                UpdateLoginButtonStates(LoginStrategyEnum.None);
                throw;
            }
        }
    }
}
