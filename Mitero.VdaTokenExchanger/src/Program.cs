using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Mitero.Services;
using Mitero.VdaTokenExchanger.Services;
using ServiceRegister = Mitero.VdaTokenExchanger.Services.ServiceRegister;

namespace Mitero.VdaTokenExchanger
{
    /// <summary>
    /// Entry point: registers services, runs one token exchange, logs start and end, and exits with
    /// 0, or with 1 from the unhandled-exception handler.
    /// </summary>
    public class Program
    {
        private const string LogPrefix = "[Program]";

        /// <summary>
        /// Exposes the logging service from the IOC.
        /// </summary>
        public static ILoggingService LoggingService { get; private set; }

        /// <summary>
        /// Exposes the <see cref="ServiceRegister"/> to the rest of the
        /// application.
        /// </summary>
        public static IServiceRegister ServiceRegister { get; } = new ServiceRegister();

        /// <summary>
        /// Provides access the application's IOC container.
        /// </summary>
        public static SimpleIoc Ioc => SimpleIoc.Default;

        [STAThread]
        public static void Main(string[] args)
        {
            // Unexpected exception logging
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Must run before the logger is resolved below; LoggingService stays null until then.
            ServiceRegister.RegisterServices(Ioc);

            LoggingService = Ioc.GetInstance<ILoggingService>();
            LoggingService.Info($"{LogPrefix} Application start.");

            // Wait() instead of await because Main cannot be async
            MainAsync().Wait();

            LoggingService.Info($"{LogPrefix} Application end.");
            // Reached even when the exchange failed, because TokenExchanger logs and swallows its
            // own errors.
            Environment.Exit(0);
        }

        /// <summary>
        /// An exception thrown here reaches Main wrapped in an AggregateException by Wait().
        /// </summary>
        public static async Task MainAsync()
        {
            await SimpleIoc.Default.GetInstance<ITokenExchanger>().ExchangeAsync();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is not always an Exception, in which case the cast passes null.
            LoggingService.Fatal(e.ExceptionObject as Exception, $"{LogPrefix} Unhandled Exception!");
            Environment.Exit(1);
        }
    }
}
