/*
 * Desktop window that logs in against an API, then downloads a CSV for a chosen date range and
 * writes it to a folder, either on demand or repeatedly on a timer. Login_Click stores the bearer
 * token in _jwtToken, and Export will not send any request without it. Start_Click arms a
 * DispatcherTimer whose ticks call Export until Stop_Click, or until the session exceeds
 * _maxSession. The export folder starts from appsettings.json and is then overridden by a per-user
 * settings.json that LoadSettings reads once the window has loaded. Most control changes write the
 * state back through SaveSettings, so the file follows the UI.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Extensions.Configuration;
using WinForms = System.Windows.Forms;

namespace Tf_Wpf_OmegaCsv_Client
{
    using System.IO;
    using Tf_Wpf_OmegaCsv_Client.Models;
    using Tf_Wpf_OmegaCsv_Client.Services;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built once in the constructor from appsettings.json, which must exist (optional: false);
        /// it supplies ExportFolder and ApiSettings:BaseUrl.
        /// </summary>
        IConfiguration _configuration;
        /// <summary>
        /// Set by a successful login and sent as the bearer token on every export; while it is null
        /// or empty, Export shows a message and returns.
        /// </summary>
        private string _jwtToken;
        string _folder = "";
        /// <summary>
        /// Overwritten by the saved settings and by SessionBox; OnTimerTick compares the elapsed
        /// session time against it on each tick.
        /// </summary>
        TimeSpan _maxSession = TimeSpan.FromHours(4); // default 4 hours
        DispatcherTimer _timer;
        /// <summary>
        /// Null until the first Start, then stamped on each Start so every run gets a fresh session
        /// window.
        /// </summary>
        DateTime? _sessionStart;

        public MainWindow()
        {
            Console.WriteLine("hej");
            InitializeComponent();

            // Deferred to Loaded so that the saved settings are applied after the defaults set
            // below and override them, including the folder from appsettings.json.
            this.Loaded += (_, __) => LoadSettings();

            _configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false)
                .Build();

            _folder = _configuration["ExportFolder"];
            FolderBox.Text = _folder;
            IntervalBox.SelectedIndex = 0; // default 15 min

            // Created without an interval; Start_Click sets the interval from the selected item
            // before starting the timer.
            _timer = new DispatcherTimer();
            _timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// Per-user settings file under local application data; as a field initializer it is set
        /// before the constructor body runs.
        /// </summary>
        private readonly string _settingsPath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Tf_OmegaCsv",
            "settings.json"
        );

        /// <summary>
        /// A failed login leaves any earlier token in place; exceptions from LoginService,
        /// including a missing base URL in the configuration, are only shown to the user.
        /// </summary>
        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var loginService = new LoginService(_configuration);
                _jwtToken = await loginService.LoginAsync(UserBox.Text, PwBox.Password);

                StatusText.Text = "Inloggning lyckades 👍";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Used by both the Export button and the timer. Validation failures and HTTP errors return
        /// after a message box, while network or file exceptions propagate to the caller, which
        /// shows them.
        /// </summary>
        private async Task Export()
        {
            if (DateFromPicker.SelectedDate == null || DateToPicker.SelectedDate == null)
            {
                MessageBox.Show("Välj datumintervall först.");
                return;
            }

            var fromDate = (DateTime)DateFromPicker.SelectedDate;
            var toDate = (DateTime)DateToPicker.SelectedDate;

            if (string.IsNullOrEmpty(_jwtToken))
            {
                MessageBox.Show("Du måste logga in först.");
                return;
            }

            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", _jwtToken);

            // Both dates are sent as yyyy-MM-dd, so any time part on the picked dates is dropped.
            string url = _configuration["ApiSettings:BaseUrl"] + $"/api/export/omega?fromDate={fromDate:yyyy-MM-dd}&toDate={toDate:yyyy-MM-dd}";

            var response = await client.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                // A 404 means the range has no data and is reported as a message rather than an
                // exception, so a running timer carries on.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    MessageBox.Show("Ingen data hittades för valt datumintervall.");
                    return; // INTE exception
                }
                else
                {
                    var error = await response.Content.ReadAsStringAsync();
                    MessageBox.Show($"Fel från servern: {response.StatusCode}\n{error}");
                    return;
                }
            }

            // The body is written unchanged to startlist.csv in the export folder, replacing the
            // previous export on each run.
            var bytes = await response.Content.ReadAsByteArrayAsync();
            await System.IO.File.WriteAllBytesAsync(
                System.IO.Path.Combine(_folder, "startlist.csv"),
                bytes);

            StatusText.Text = $"Exporterat {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
        }

        /// <summary>
        /// A missing, unreadable or malformed file is ignored and the window keeps its defaults; an
        /// exception part-way through leaves the fields applied so far in place.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                if (!File.Exists(_settingsPath))
                    return;

                var json = File.ReadAllText(_settingsPath);
                var settings = JsonSerializer.Deserialize<UISettings>(json);

                if (settings == null)
                    return;

                // UI
                // Freetext box
                UserBox.Text = settings.UserName.ToString();

                // Folder
                _folder = settings.ExportFolder;
                // The saved folder replaces the one read from appsettings.json.
                FolderBox.Text = _folder;

                // Session length
                if (settings.MaxSessionHours > 0)
                    _maxSession = TimeSpan.FromHours(settings.MaxSessionHours);

                // Combobox (session length)
                SessionBox.Text = settings.MaxSessionHours.ToString();

                // Dates
                DateFromPicker.SelectedDate = settings.DateFrom;
                DateToPicker.SelectedDate = settings.DateTo;

                // Combobox interval
                if (settings.IntervalMinutes > 0)
                {
                    // A value of zero or less keeps the interval chosen in the constructor;
                    // otherwise the item whose text equals the minutes is selected, and with no
                    // match the selection stays unchanged.
                    foreach (ComboBoxItem item in IntervalBox.Items)
                    {
                        if (item.Content.ToString() == settings.IntervalMinutes.ToString())
                        {
                            IntervalBox.SelectedItem = item;
                        }
                    }
                }
            }
            catch
            {
                // ignore fel i settings – appen ska fortsätta fungera
            }
        }

        /// <summary>
        /// Returns before the window has loaded, so change events raised while the constructor sets
        /// up the controls, such as setting IntervalBox.SelectedIndex, cannot overwrite the file
        /// with defaults.
        /// </summary>
        private void SaveSettings()
        {
            if (!this.IsLoaded) return;

            // Creates the Tf_OmegaCsv folder on first save and leaves an existing folder as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath)!);

            // An interval that does not parse is stored as 5, and MaxSessionHours truncates to
            // whole hours, which is exact because _maxSession is only ever set from whole hours
            // (4.0 h gives 4).
            var settings = new UISettings
            {
                UserName = UserBox.Text,
                ExportFolder = _folder,
                IntervalMinutes = int.TryParse(
                    (IntervalBox.SelectedItem as ComboBoxItem)?.Content?.ToString(),
                    out int interval) ? interval : 5,
                DateFrom = DateFromPicker?.SelectedDate,
                DateTo = DateToPicker?.SelectedDate,
                MaxSessionHours = (int)_maxSession.TotalHours
            };

            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_settingsPath, json);
        }

        private void ChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            using var dlg = new WinForms.FolderBrowserDialog();
            // Cancelling the dialog leaves both the folder and the settings file unchanged.
            if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                FolderBox.Text = dlg.SelectedPath;
                _folder = dlg.SelectedPath;
                SaveSettings();
            }
        }

        /// <summary>
        /// Runs a single export independently of the timer; any exception that Export lets through
        /// is shown instead of escaping the async void handler.
        /// </summary>
        private async void ExportNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Export();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Exporten misslyckades: {ex.Message}");
            }
        }

        /// <summary>
        /// The timer is only started when the selected interval parses as whole minutes; the first
        /// tick, and so the first automatic export, comes one interval later.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if (IntervalBox.SelectedItem is ComboBoxItem item &&
                int.TryParse(item.Content.ToString(), out int minutes))
            {
                _timer.Interval = TimeSpan.FromMinutes(minutes);
                _timer.Start();
                StatusText.Text = $"Autoexport startad — varje {minutes} minut(er)";
            }

            // Resetting the session clock here makes the max-session limit count from the latest
            // Start.
            _sessionStart = DateTime.Now;
            UpdateUiRunning(true);
        }

        private async void OnTimerTick(object sender, EventArgs e)
        {
            // Checked before each export, so with a 4-hour limit the first tick after more than 4
            // hours have passed stops the timer instead of exporting.
            if (_sessionStart != null && DateTime.Now - _sessionStart > _maxSession)
            {
                _timer.Stop();
                UpdateUiRunning(false);
                StatusText.Text = $"Sessionen stoppades (max {_maxSession.TotalHours} timmar). Starta igen för att fortsätta.";
                return;
            }

            // A failed export is shown and the timer keeps ticking, as for the checks in Export.
            try
            {
                await Export();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Exporten misslyckades: {ex.Message}");
            }
        }

        /// <summary>
        /// Keeps the Start and Stop buttons mutually exclusive and starts or stops the
        /// BlinkStoryboard resource of RunIndicator along with its visibility.
        /// </summary>
        private void UpdateUiRunning(bool running)
        {
            // Start button
            StartBtn.IsEnabled = !running;
            StartBtn.Background = running
                ? new SolidColorBrush(Colors.LightGray)
                : new SolidColorBrush(Colors.LightGreen);

            // Stop button
            StopBtn.IsEnabled = running;
            StopBtn.Background = running
                ? new SolidColorBrush(Colors.IndianRed)
                : new SolidColorBrush(Colors.LightGray);

            // Indicator
            if (running)
            {
                RunIndicator.Visibility = Visibility.Visible;
                var sb = (Storyboard)RunIndicator.Resources["BlinkStoryboard"];
                sb.Begin();
            }
            else
            {
                var sb = (Storyboard)RunIndicator.Resources["BlinkStoryboard"];
                sb.Stop();
                RunIndicator.Visibility = Visibility.Hidden;
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // Leaves _sessionStart as it is; the next Start overwrites it.
            _timer.Stop();
            UpdateUiRunning(false);
            StatusText.Text = $"Export stoppad.";
        }

        /// <summary>
        /// This handler and the date and user handlers below only persist the current UI state
        /// through SaveSettings.
        /// </summary>
        private void IntervalBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSettings();
        }

        private void DateFromPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSettings();
        }

        private void DateToPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSettings();
        }

        private void UserBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Only positive whole hours are accepted; any other selection keeps the current limit and
        /// skips the save. A new limit also applies to a session that is already running, because
        /// OnTimerTick reads _maxSession on each tick.
        /// </summary>
        private void SessionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SessionBox.SelectedItem is ComboBoxItem item)
            {
                if (int.TryParse(item.Content?.ToString(), out int hours) && hours > 0)
                {
                    _maxSession = TimeSpan.FromHours(hours);
                    SaveSettings();
                }
            }
        }
    }
}
