/*
 * Boots the WPF application: the constructor builds a generic host whose configuration, logging
 * and dependency container are filled by ConfigureServices, then publishes the container through
 * the static ServiceProvider. OnStartup starts the host, installs the current user principal,
 * routes the launch arguments and shows the main window. Arguments passed to the app later arrive
 * through Program.Manager.ArgumentsReceived and take the same HandleCommandLineArgs path, but with
 * launch false. Unhandled exceptions from the dispatcher, the app domain and unobserved tasks all
 * funnel into LogUnhandledException, which shows user-facing errors as toasts and logs everything
 * else.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using NLog.Extensions.Logging;
using Polly;
using Polly.Extensions.Http;
using Refit;
using ObvaBex.Desktop.Auth.Middleware;
using ObvaBex.Desktop.Auth.Models;
using ObvaBex.Desktop.Auth.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Tracking;
using ObvaBex.Desktop.Tracking.CSV;
using ObvaBex.Desktop.Tracking.Interfaces;
using Obvabex.Application.Helpers;
using Obvabex.Application.Models;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Modules.LightEditing;
using Obvabex.Application.Modules.Surveys;
using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion;
using Obvabex.Application.Services.OfficeToPdfConversion.Interfaces;
using Obvabex.Application.ViewModels;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Desktop.Services.Middleware;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Obvabex.Application
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Set once in the constructor and read by static and instance code alike, so nothing may
		/// resolve services before the host is built.
		/// </summary>
		public static IServiceProvider ServiceProvider { get; private set; }

		private readonly IHost _host;
		/// <summary>
		/// Maps a leading command-line switch to the batch panel it opens; the comparer makes
		/// "/MERGE" and "/merge" equivalent.
		/// </summary>
		private readonly Dictionary<string, SidePanelType> _argumentsToCommands = new Dictionary<string, SidePanelType>(StringComparer.OrdinalIgnoreCase)
		{
			{"/compress", SidePanelType.BatchCompress },
			{"/convert", SidePanelType.BatchConvert},
			{"/toimage", SidePanelType.BatchPdfToImage },
			{"/protect", SidePanelType.BatchLock },
			{"/unlock", SidePanelType.BatchUnlock },
			{"/merge", SidePanelType.BatchMerge }
		};

		private readonly Guid _appGuid = new Guid("{64e90306-fe1a-4643-98b6-b3ac30b2f343}");

		#region startup

		public App()
		{
			SplashScreenHelper.Show();
			// Copies SystemRoot into windir for this process only, so later code that reads windir
			// sees the system directory.
			Environment.SetEnvironmentVariable("windir", Environment.GetEnvironmentVariable("SystemRoot"));

			//The default user.config file is stored in, and loaded from, a versioned directory so needs updating.
			if (Obvabex.Application.Properties.Settings.Default.UpgradeRequired)
			{
				Obvabex.Application.Properties.Settings.Default.Upgrade();
				Obvabex.Application.Properties.Settings.Default.UpgradeRequired = false;
				Obvabex.Application.Properties.Settings.Default.Save();
			}

			// Both the content root and the JSON base path come from the entry assembly's folder
			// rather than the working directory, so configuration loads the same way whatever
			// folder the app is launched from.
			_host = Host.CreateDefaultBuilder()
				   .UseContentRoot(GetBasePath())
				   .ConfigureAppConfiguration((context, builder) =>
				   {
					   builder
						   .SetBasePath(GetBasePath())
						   .AddJsonFile("Properties\\appsettings.json", optional: false)
						   .AddJsonFile($"Properties\\appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", optional: true);
				   })
				   .ConfigureServices((context, services) =>
				   {
					   ConfigureServices(context.Configuration, services);
				   })
				   .ConfigureLogging((context, logging) =>
				   {
					   logging
						.AddConfiguration(context.Configuration.GetSection("Logging"))
						.AddNLog("nlog.Release.config")
						.AddEventLog();
				   }).Build();

			ServiceProvider = _host.Services;

			// The tracking logger provider can only be added after Build, because the tracking
			// service it wraps comes from the finished container.
			var trackingService = ServiceProvider.GetService<ITrackingService>();
			var loggerFactory = ServiceProvider.GetService<ILoggerFactory>();
			loggerFactory?.AddProvider(new TrackingLoggerProvider(trackingService));
			// Runs after ServiceProvider is assigned because LogUnhandledException resolves its
			// logger from it.
			SetupExceptionHandling();

			TranslationSource.Instance.AddResourceManager(Obvabex.Translations.Resource.ResourceManager);
			// Fixes the UI culture before any window exists, so resources resolved later use the
			// chosen language.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(TranslationSource.MyLanguage);
		}

		/// <summary>
		/// Gets the application base path
		/// </summary>
		/// <returns></returns>
		private string GetBasePath()
		{
			var location = Assembly.GetEntryAssembly()?.Location;
			// Returns null when there is no entry assembly, since GetDirectoryName(null) returns
			// null.
			return System.IO.Path.GetDirectoryName(location);
		}

		private void ConfigureServices(IConfiguration configuration, IServiceCollection services)
		{
			// Settings are registered as IOptions for injected services and also bound eagerly
			// into config, because the registration lambdas below need VersionUrl and ApiBasePath
			// right away.
			services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));
			var config = configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
			var trackingConfig = configuration.GetSection(nameof(Analytics)).Get<Analytics>();

			services.AddHttpClient("TrackingAnalytics", c =>
			{
				c.BaseAddress = new Uri($"{trackingConfig.Url}/v2/pluto");
			});

			services.AddHttpClient("TrackingAuthentication", c =>
			{
				c.BaseAddress = new Uri($"{trackingConfig.Url}/v1/token");
			});

			// The local token is read once, while services are configured, and is captured by the
			// tracking service, the analytics handler and the User-Agent builder.
			var localToken = new LocalTokenManager().GetToken();

			services.AddSingleton<ITrackingService>((o) =>
					new TrackingService(localToken,
						o.GetService<ILogger<TrackingService>>(),
						o.GetService<IHttpClientFactory>(),
						o.GetService<IProService>(),
						Obvabex.Application.Properties.Settings.Default,
						o.GetService<IEventLogger>()
						));

			services.AddTransient<IModalService>(o => new ModalService(o.GetService<ITrackingService>()));

			services.AddTransient<IUtilitiesService>(provider => new UtilitiesService(
				provider.GetService<ILogger<UtilitiesService>>()
			));

			services.AddTransient<IFeedbackService>(provider => new FeedbackService(
				provider.GetService<ISessionService>(),
				provider.GetService<IOptions<AppSettings>>(),
				provider.GetService<ILogger<FeedbackService>>()
			));

			services.AddSingleton<IFileTaskService, FileTaskService>();

			services.AddTransient<IPdfConverter>(o => new PdfConverter(o.GetService<ILogger<PdfConverter>>()));

			services.AddSingleton<IPdfToImageConverter, PdfToImageConverter>();

			services.AddTransient<IOfficeToPdfConverter>(o => new OfficeToPdfConverter(o.GetService<ILogger<OfficeToPdfConverter>>()));

			services.AddTransient<IImageToPdfConverter>(o => new ImageToPdfConverter());

			services.AddSingleton<IRecentFilesService>(provider => new RecentFilesService(
				GalaSoft.MvvmLight.Messaging.Messenger.Default,
				provider.GetService<IDocumentStorageService>(),
				provider.GetService<ILogger<RecentFilesService>>()
			));

			services.AddSingleton<IUserSettingsService, UserSettingsService>();

			services.AddTransient<IUpdateService>(provider => new UpdateService(config.VersionUrl, provider.GetService<IUserSettingsService>()));

			var authConfig = configuration.GetSection(nameof(AuthenticationV3)).Get<AuthenticationV3>();
			var leanplumConfig = configuration.GetSection("Leanplum").Get<LeanplumSettings>();

			// userAgent is a lazy iterator, so its body runs again each time a client's configure
			// callback passes it to AddRange, not here.
			var userAgent = GetUserAgentValues(localToken);

			services.AddTransient<KeycloakHttpHandler>();
			services.AddTransient<ProServiceHttpHandler>();
			services.AddTransient<LeanplumHttpHandler>(p =>
				new LeanplumHttpHandler(leanplumConfig, localToken));

			#region Keycloak

			services.AddHttpClient(Constants.KeycloakHttpClientName, c =>
			 {
				 c.BaseAddress = new Uri(authConfig.BaseUrl ?? "");
				 c.DefaultRequestHeaders.UserAgent.AddRange(userAgent);
			 }).AddPolicyHandler(GetRetryPolicy()).AddHttpMessageHandler<KeycloakHttpHandler>();
			services.Configure<AuthenticationV3>(configuration.GetSection(nameof(AuthenticationV3)));

			services.AddSingleton<IAuthenticationService, AuthenticationService>();
			services.AddSingleton<ITokenService, TokenService>();
			services.AddSingleton<ICacheService, CacheService>();

			#endregion Keycloak

			#region ProService

			services.AddHttpClient(Constants.ProServiceHttpClientName, c =>
			{
				c.BaseAddress = new Uri(config.ApiBasePath ?? "");
				c.DefaultRequestHeaders.UserAgent.AddRange(userAgent);
			}).AddPolicyHandler(GetRetryPolicy()).AddHttpMessageHandler<ProServiceHttpHandler>();

			services.AddSingleton<IProService, ProService>();

			#endregion ProService

			#region EventLogger

			services.AddSingleton<IEventLogger, CSVEventLogger>();

			#endregion EventLogger

			#region Leanplum

			// Refit generates the ILeanplumService implementation; every call goes through
			// LeanplumHttpHandler on a client rooted at the configured base URL.
			services.AddRefitClient<ILeanplumService>()
				.ConfigureHttpClient(c => c.BaseAddress = new Uri(leanplumConfig.ApiBaseUrl))
				.AddHttpMessageHandler<LeanplumHttpHandler>();

			services.AddSingleton<ISessionService, SessionService>();

			#endregion Leanplum

			#region Convert

			services.AddTransient<IPdfConversionService>(provider => new PdfConversionService(
				provider.GetService<IPdfConverter>()
			));

			services.AddTransient<IOfficeToPdfConversionService>(provider => new OfficeToPdfConversionService(
				provider.GetService<IOfficeToPdfConverter>(),
				provider.GetService<IFileTaskService>()
			));

			services.AddSingleton<IPdfToImageService, PdfToImageService>();

			#endregion Convert

			services.AddSingleton<IDocumentStorageService, DocumentStorageService>();

			#region LightEditing

			services.AddSingleton<IPencilService, PencilService>();
			services.AddSingleton<IHighlighterService, HighlighterService>();
			services.AddSingleton<IShapeService, ShapeService>();
			services.AddSingleton<ITextService, TextService>();

			services.AddSingleton<ILightEditingServices, LightEditingServices>();

			#endregion LightEditing

			services.AddSingleton<IBatchProcessService, BatchProcessService>();

			services.AddSingleton<INotificationService, NotificationService>();

			#region EditingTools

			services.AddSingleton<ICompressionService, CompressionService>();
			services.AddSingleton<IConversionService, ConversionService>();
			services.AddSingleton<IProtectionService, ProtectionService>();
			services.AddSingleton<INumberPageService, NumberPageService>();
			services.AddSingleton<IMergeService, MergeService>();
			services.AddSingleton<IImageToPdfService, ImageToPdfService>();

			#endregion EditingTools

			services.AddSingleton<IPrintService, PrintService>();

			#region Views

			services.AddSingleton<MainViewModel>();
			services.AddSingleton<AccountViewModel>();
			services.AddSingleton<ProcessingViewModel>();
			services.AddSingleton<OpenProtectedFileViewModel>();
			services.AddSingleton<FilesViewModel>();
			services.AddSingleton<HelpViewModel>();
			services.AddSingleton<LanguageSelectorViewModel>();
			services.AddSingleton<NpsViewModel>();

			// Exactly one window type is registered; GetMainWindow makes the same IsWine() check,
			// so it never asks for the type that was left out.
			if (AppModelManager.IsWine())
			{
				services.AddSingleton<MacWindow>();
			}
			else
			{
				services.AddSingleton<MainWindow>();
			}

			services.AddScoped<DocumentViewModel>();

			#endregion Views
		}

		private ITabWindow GetMainWindow()
		{
			if (AppModelManager.IsWine())
			{
				// GetRequiredService throws rather than returning null, and since the window is a
				// singleton every caller gets the same instance.
				return _host.Services.GetRequiredService<MacWindow>();
			}

			return _host.Services.GetRequiredService<MainWindow>();
		}

		/// <summary>
		/// Installs the default thread principal, holding the cached user or an anonymous identity,
		/// which sign-in and sign-out later change.
		/// </summary>
		private void CheckAuthState()
		{
			var cachedUser = ServiceProvider.GetService<ITokenService>()?.GetCachedUser(false);
			// A missing token service and an absent cached user both lead to an anonymous
			// identity.
			var principal = new UserPrincipal
			{
				Identity = cachedUser != null ? new UserIdentity(cachedUser) : new AnonymousIdentity()
			};
			// Setting the app-domain default as well as the current thread's principal means
			// threads created later also start with this identity.
			AppDomain.CurrentDomain.SetThreadPrincipal(principal);
			System.Threading.Thread.CurrentPrincipal = principal;
		}

		/// <summary>
		/// Builds three User-Agent parts: the app name with its four-part version, a parenthesized
		/// platform comment, and the runtime tag.
		/// </summary>
		private static IEnumerable<ProductInfoHeaderValue> GetUserAgentValues(string localToken)
		{
			var appVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(4);
			yield return new ProductInfoHeaderValue("Obvabex-Desktop", appVersion);

			// Only the first three hash bytes are kept, as six lowercase hex characters; bytes
			// 0xAB, 0x0C, 0xFF give "ab0cff". The token itself never reaches the header.
			using var md5 = System.Security.Cryptography.MD5.Create();
			var bytesToHash = System.Text.Encoding.ASCII.GetBytes(localToken);
			var hash = md5.ComputeHash(bytesToHash);

			var sb = new StringBuilder();
			for (var i = 0; i < Math.Min(hash.Length, 3); i++)
			{
				sb.Append(hash[i].ToString("X2").ToLower());
			}

			#region Windows variables

			// Registry.GetValue returns the 0 default when UBR is absent, so the segment reads
			// ".0".
			var winBuildNumber = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "UBR", 0);
			var osVersion = Environment.OSVersion.Version;

			#endregion Windows variables

			// The single-string ProductInfoHeaderValue constructor treats its value as a header
			// comment, which is why the text has to be wrapped in parentheses.
			yield return new ProductInfoHeaderValue($"(Windows {osVersion.ToString(3)}.{winBuildNumber}; {sb}; {System.Globalization.CultureInfo.CurrentUICulture.Name})");
			yield return new ProductInfoHeaderValue("dotnet", "6.0");
		}

		#endregion startup

		#region helpers

		/// <summary>
		/// Retries transient HTTP failures, NetworkErrorException and 404 responses up to three
		/// times, waiting 2, 4 and then 8 seconds (2^attempt), so a request can take about 14 extra
		/// seconds before its last result is returned.
		/// </summary>
		private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
		{
			return HttpPolicyExtensions.HandleTransientHttpError()
					.Or<NetworkErrorException>()
					.OrResult(msg => msg.StatusCode == HttpStatusCode.NotFound )
					.WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
		}

		#endregion helpers

		#region Overrides

		/// <summary>
		/// The method is async void, so the awaits run on the dispatcher, and CheckAuthState runs
		/// only after the host's hosted services have started.
		/// </summary>
		protected override async void OnStartup(StartupEventArgs e)
		{
			await _host.StartAsync();

			CheckAuthState();

			HandleCommandLineArgs(e.Args, true);
			// HandleCommandLineArgs resolved the same singleton window already, so documents it
			// opened show up in the window displayed here.
			var mainWindow = MultipleWindowManager.Current.LastActiveWindow ?? GetMainWindow();
			mainWindow.Show();
			Program.Manager.AddHook(mainWindow as Window);

			// Later arguments are handled with launch false, so they never open the welcome file
			// and instead bring the window forward.
			Program.Manager.ArgumentsReceived += (args) => HandleCommandLineArgs(args, false);

			base.OnStartup(e);
		}

		#endregion Overrides

		#region Single Instance

		/// <summary>
		/// When args is non-empty, every path inside the try returns, except a single folder that
		/// holds no PDFs or a thrown exception; only then, or when there are no args, does the code
		/// reach the welcome or activation step.
		/// </summary>
		private void HandleCommandLineArgs(string[] args, bool launch)
		{
			var mainWindow = MultipleWindowManager.Current.LastActiveWindow ?? GetMainWindow();
			var mainViewModel = mainWindow.ViewModel;
			var logger = ServiceProvider.GetService<ILogger<App>>();
			try
			{
				var queue = new Queue<string>(args);

				if (queue.TryPeek(out var selectString))
				{
					SidePanelType? batchType = null;
					// Only the first argument can be a switch, and it is removed so that param
					// holds just the paths.
					if (_argumentsToCommands.TryGetValue(selectString, out var command))
					{
						batchType = command;
						queue.Dequeue();
					}

					var param = queue.ToArray();
					// A single folder argument is expanded to its top-level *.pdf files; "/merge
					// C:\docs" merges every PDF directly in that folder.
					if (param.Length == 1 && System.IO.Directory.Exists(param.First()))
					{
						param = System.IO.Directory.GetFiles(param.First(), "*.pdf");
					}

					// Without a switch, each path is opened as its own document, with
					// "file-explorer" passed as the source.
					if (!batchType.HasValue && param.Length > 0)
					{
						foreach (var file in param)
						{
							mainViewModel.TryOpenPDF(System.IO.Path.GetFullPath(file), System.IO.Path.GetFileName(file), "file-explorer");
						}

						return;
					}

					if (batchType.HasValue)
					{
						// A switch with no paths still opens its batch panel, with an empty array.
						mainViewModel.TryOpenBatch(batchType.Value, param);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Exception occurred when trying to fetch file to open from arguments");
			}

			// The welcome document opens only at launch, only while the stored AppVersion setting
			// is empty, and never when IsWine() is true.
			if (launch && string.IsNullOrEmpty(Obvabex.Application.Properties.Settings.Default.AppVersion) && !AppModelManager.IsWine())
			{
				var documentStorageService = ServiceProvider.GetService<IDocumentStorageService>();
				documentStorageService?.CopyWelcomeFile();

				var welcomeFilePath = documentStorageService?.GetWelcomeFilePath(false);

				if (welcomeFilePath != null)
				{
					mainViewModel.TryOpenPDF(welcomeFilePath, "Welcome.pdf", "file-explorer");
					return;
				}
			}
			else if (!launch && mainWindow is Window window)
			{
				window.Activate();
			}
		}

		#endregion Single Instance

		/// <summary>
		/// Logs unhandled exceptions in different places in the app execution
		/// </summary>
		private void SetupExceptionHandling()
		{
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
				LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");

			// Marking dispatcher exceptions as handled keeps the UI thread running after they are
			// logged; app-domain exceptions cannot be handled this way.
			Current.DispatcherUnhandledException += (s, e) =>
			{
				LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
				e.Handled = true;
			};

			TaskScheduler.UnobservedTaskException += (s, e) =>
			{
				LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
				// Marking the exception observed stops it from being escalated by the task
				// scheduler.
				e.SetObserved();
			};
		}

		private void LogUnhandledException(Exception exception, string source)
		{
			var ex = UnwrapException(exception);
			// Exceptions that carry a user message are shown as a one-line error toast and are not
			// logged.
			if (ex is UserMessageException userMessageEx)
			{
				new ToastModel()
				{
					ParagraphText = userMessageEx.UserMessage,
					ToastType = ToastTypeEnum.OneLine | ToastTypeEnum.Error
				}.Show();
				return;
			}

			try
			{
				var logger = ServiceProvider.GetService<ILogger<App>>();
				var assemblyName = Assembly.GetExecutingAssembly().GetName();
				var errorMessage = $"Unhandled {source} in {assemblyName.Name} v{assemblyName.Version}";

				logger.LogError(ex, errorMessage);
			}
			catch (Exception ex2)
			{
				// The fallback uses null-conditional calls, so a failure while logging cannot
				// throw out of the handler.
				ServiceProvider?.GetService<ILogger<App>>()?.LogError(ex2, "Exception happened while logging");
			}
		}

		/// <summary>
		/// Looks for a UserMessageException one level down and peels off TargetInvocationException
		/// wrappers recursively. Example: TargetInvocationException → AggregateException →
		/// UserMessageException: the first inner is not a user message, so the method recurses on
		/// the AggregateException, whose InnerException is the user message, and that is returned.
		/// </summary>
		private Exception UnwrapException(Exception exception)
		{
			if (exception.InnerException != null)
			{
				if (exception.InnerException is UserMessageException)
				{
					return exception.InnerException;
				}
			}

			if (exception is TargetInvocationException && exception.InnerException != null)
			{
				return UnwrapException(exception.InnerException);
			}

			return exception;
		}
	}
}
