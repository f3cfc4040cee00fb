using System;
using System.Windows;
using System.Windows.Controls;

namespace VSteerReceiver
{
    /// <summary>
    /// Creates and joins the program's parts: the profiles, the receiver, the virtual pad while a
    /// profile runs, and the tester window while it is open.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ProfileManager _profiles = new();
        private readonly UdpReceiver _receiver;
        /// <summary>
        /// Guards _pad, which the receiver's thread drives and the UI thread creates and disposes.
        /// </summary>
        private readonly object _padLock = new();
        private ViGEmXboxController? _pad;
        private TesterWindow? _tester;

        public MainWindow()
        {
            InitializeComponent();
            _profiles.ActiveProfileChanged += OnActiveProfileChanged;
            ProfileList.ItemsSource = _profiles.Profiles;
            ProfileList.SelectedItem = _profiles.SelectedProfile;
            _receiver = new UdpReceiver(UdpReceiver.DefaultPort, OnState);
        }

        /// <summary>
        /// Called on the receiver's thread for each state from the device.
        /// </summary>
        private void OnState(ControllerState state)
        {
            var active = _profiles.ActiveProfile;
            lock (_padLock)
            {
                if (active != null) _pad?.Apply(state, active.Mapping);
            }
            var map = (active ?? _profiles.SelectedProfile)?.Mapping;
            if (map != null) _tester?.UpdateState(state, map);
        }

        /// <summary>
        /// The pad is connected while a profile runs and disposed when none does.
        /// </summary>
        private void OnActiveProfileChanged(GameProfile? profile)
        {
            lock (_padLock)
            {
                if (profile != null) _pad ??= new ViGEmXboxController();
                else { _pad?.Dispose(); _pad = null; }
            }
        }

        private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared while a deleted profile leaves the list; Delete_Click selects the next one.
            if (ProfileList.SelectedItem is not GameProfile p) return;
            _profiles.SelectedProfile = p;
            NameBox.DataContext = p;
            ShowMapping(p);
        }

        /// <summary>
        /// One row per MappingConfig input: its label for this profile and its pad target.
        /// </summary>
        private void ShowMapping(GameProfile p)
        {
            MappingRows.Children.Clear();
            foreach (var prop in typeof(MappingConfig).GetProperties())
            {
                var label = new TextBox { Text = p.GetInputName(prop.Name), Width = 180, Margin = new Thickness(0, 2, 8, 2) };
                label.LostFocus += (_, _) =>
                {
                    p.SetInputName(prop.Name, label.Text);
                    label.Text = p.GetInputName(prop.Name);
                    _profiles.Save();
                };

                var target = new ComboBox
                {
                    ItemsSource = Enum.GetValues(prop.PropertyType),
                    SelectedItem = prop.GetValue(p.Mapping),
                    Width = 160,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                target.SelectionChanged += (_, _) =>
                {
                    prop.SetValue(p.Mapping, target.SelectedItem);
                    _profiles.Save();
                };

                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(label);
                row.Children.Add(target);
                MappingRows.Children.Add(row);
            }
        }

        private void Edit_LostFocus(object sender, RoutedEventArgs e) => _profiles.Save();

        private void New_Click(object sender, RoutedEventArgs e) => ProfileList.SelectedItem = _profiles.AddNew();

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            if (_profiles.SelectedProfile is { } p) ProfileList.SelectedItem = _profiles.Duplicate(p);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (_profiles.SelectedProfile is not { } p) return;
            int idx = _profiles.Profiles.IndexOf(p);
            _profiles.Delete(p);
            ProfileList.SelectedItem = _profiles.Profiles[Math.Min(idx, _profiles.Profiles.Count - 1)];
        }

        private void Start_Click(object sender, RoutedEventArgs e) => _profiles.SetActive(_profiles.SelectedProfile);

        private void Stop_Click(object sender, RoutedEventArgs e) => _profiles.SetActive(null);

        private void Tester_Click(object sender, RoutedEventArgs e)
        {
            if (_tester == null)
            {
                _tester = new TesterWindow { Owner = this };
                _tester.Closed += (_, _) => _tester = null;
                _tester.Show();
            }
            else _tester.Activate();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _profiles.Save();
            _receiver.Dispose();
            _profiles.SetActive(null);
        }
    }
}
