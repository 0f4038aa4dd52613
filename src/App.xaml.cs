using System;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Fonts;

namespace pcmedibill
{
    public partial class App : Application
    {
        /// <summary>
        /// Fonts, database and licence come first; the main window opens only once the licence
        /// check has passed, or the activation window has accepted a key.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The activation dialog may open and close before the main window exists.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // PDFsharp 6 needs a resolver before any PDF is drawn.
            GlobalFontSettings.FontResolver = new SimpleFontResolver();
            DatabaseHelper.InitializeDatabase();

            if (!LicenseManager.VerifyLicense(out string error) && new ActivationWindow(error).ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            var window = new MainWindow();
            MainWindow = window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }

        /// <summary>
        /// Sets the brushes that MainWindow.xaml takes as DynamicResource. "Classic White &amp;
        /// Black" (or "Classic") is white and black, "Custom" uses the custom colours, and any
        /// other name is the soft light blue theme.
        /// </summary>
        public static void ApplyTheme(AppSettings settings)
        {
            string theme = settings.Theme;
            Color background, panel, text;
            if (theme.Equals("Classic White & Black", StringComparison.OrdinalIgnoreCase) ||
                theme.Equals("Classic", StringComparison.OrdinalIgnoreCase))
            {
                background = Colors.White;
                panel = Colors.White;
                text = Colors.Black;
            }
            else if (theme.Equals("Custom", StringComparison.OrdinalIgnoreCase))
            {
                background = (Color)ColorConverter.ConvertFromString(settings.CustomBgColor);
                panel = background;
                text = (Color)ColorConverter.ConvertFromString(settings.CustomTextColor);
            }
            else
            {
                background = Color.FromRgb(0xEA, 0xF2, 0xFB);
                panel = Colors.White;
                text = Color.FromRgb(0x1E, 0x29, 0x3B);
            }

            Current.Resources["AppBackgroundBrush"] = new SolidColorBrush(background);
            Current.Resources["PanelBackgroundBrush"] = new SolidColorBrush(panel);
            Current.Resources["AppTextBrush"] = new SolidColorBrush(text);
        }
    }
}
