/*
 * Code-behind for a webcam picker control. A SelectedIndex change goes through the static
 * dependency property callback and the shared handler to each loaded instance, which passes only
 * its own change to the view model. The view model sets Model.SelectedWebcam, and that
 * notification is re-raised as SelectionChanged. Handlers are attached on Loaded and removed on
 * Unloaded and Dispose. Opening the drop-down rescans the devices and keeps the current device
 * selected by moniker while it is still present.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordavia.FCM.MVVM.WebcamSelector;
using Tordavia.FCM.Utils.Extensions;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM
{
    public partial class WebcamSelector : UserControl, IDisposable
    {
        /// <summary>
        /// The default 0 matches the model's preselection of the first device; a default value
        /// raises no change callback.
        /// </summary>
        internal static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int?), typeof(WebcamSelector),
            new PropertyMetadata(0, OnSelectedItemChanged));

        /// <summary>
        /// Static because the registration callback is static, so one chain is shared by every
        /// instance of the control.
        /// </summary>
        private static FaceCaptureProperties.PropertyChangeHandler _selectedIndexChanged;

        private WebcamSelectorViewModel _viewModel;

        public event EventHandler<WebcamSelectionEventArgs> SelectionChanged;

        public int? SelectedIndex
        {
            get { return (int?)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public WebcamSelector()
        {
            InitializeComponent();
            _viewModel = new WebcamSelectorViewModel();
            WebcamSelectorContainer.DataContext = _viewModel;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The static callback reaches every loaded instance, so each handler keeps to changes
            // of its own SelectedIndex.
            _selectedIndexChanged += OnSelectedIndexChanged;
            _viewModel.Model.PropertyChanged += Model_PropertyChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _selectedIndexChanged -= OnSelectedIndexChanged;
            _viewModel.Model.PropertyChanged -= Model_PropertyChanged;
        }

        private void OnSelectedIndexChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != this)
            {
                return;
            }
            // An index past the end of the device list makes SelectWebcam throw.
            _viewModel.SelectWebcam(SelectedIndex);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes are forwarded; changes to the Webcams list are ignored.
            if (e.PropertyName == nameof(_viewModel.Model.SelectedWebcam))
            {
                SelectionChanged?.Invoke(this, new WebcamSelectionEventArgs(_viewModel.Model.SelectedWebcam));
            }
        }

        private static void OnSelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            _selectedIndexChanged?.Invoke(obj, args);
        }

        private void CameraComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var webcams = WebcamInfo.GetWebcamDevices();
            // SequenceEqual compares with WebcamInfo.Equals, that is by moniker and in order, so
            // an unchanged device list returns before the model is touched.
            if (_viewModel.Model.Webcams.SequenceEqual(webcams))
            {
                return;
            }

            string selectedItemId = _viewModel.Model.SelectedWebcam?.MonikerString;
            int? previousIndex = SelectedIndex;
            // Example: the selected device sat at 1 and an earlier device was unplugged, so
            // newIndex is 0; if the selected device itself is gone, newIndex is -1; with no
            // selection it is null.
            int? newIndex = !string.IsNullOrWhiteSpace(selectedItemId)
                ? webcams.IndexOf(item => item.MonikerString == selectedItemId)
                : (int?)null;

            // refresh the list without raising a selection change
            _viewModel.Model.PropertyChanged -= Model_PropertyChanged;
            _viewModel.Model.Webcams = webcams;
            _viewModel.Model.PropertyChanged += Model_PropertyChanged;

            // When the position is unchanged, SelectedWebcam keeps the instance from the old list;
            // otherwise a found device is reselected from the new list and a missing one clears
            // the selection. Any real change to SelectedWebcam raises SelectionChanged.
            if (newIndex != previousIndex)
            {
                _viewModel.Model.SelectedWebcam = newIndex.HasValue && newIndex.Value >= 0
                    ? webcams.ElementAt(newIndex.Value)
                    : null;
            }
        }

        /// <summary>
        /// Handlers come off Model before _viewModel.Dispose, because that call sets Model to null.
        /// </summary>
        public void Dispose()
        {
            WebcamSelectorContainer.DataContext = null;
            _selectedIndexChanged -= OnSelectedIndexChanged;
            _viewModel.Model.PropertyChanged -= Model_PropertyChanged;
            // A later Loaded or Unloaded would reach the nulled view model.
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            _viewModel.Dispose();
            _viewModel = null;
        }
    }
}
