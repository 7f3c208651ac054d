/*
 * Lists the capabilities that a chosen webcam offers in a combo box and reports the user's choice.
 * Setting SelectedWebcam reloads the list from WebcamCapabilities.GetValidCapabilities and keeps
 * SelectedCapabilities on an item of that list, or null when the list is empty. SelectionChanged
 * is raised only while the control is loaded, and only when the combo box selects a non-null item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM
{
    /// <summary>
    /// Interaction logic for ResolutionSelector.xaml
    /// </summary>
    public partial class ResolutionSelector : UserControl
    {
        #region public properties
        /// <summary>
        /// The field name differs from the registered name SelectedWebcam, and bindings and XAML
        /// use the registered name.
        /// </summary>
        internal static readonly DependencyProperty WebcamMonikerProperty = DependencyProperty.Register
            ("SelectedWebcam", typeof(string), typeof(ResolutionSelector), new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedCameraChanged)));

        public string SelectedWebcam
        {
            get
            {
                return (string)GetValue(WebcamMonikerProperty);
            }
            set
            {
                SetValue(WebcamMonikerProperty, value);
            }
        }

        /// <summary>
        /// Two-way by default, so a binding on SelectedCapabilities receives the value that the
        /// webcam change callback assigns.
        /// </summary>
        internal static readonly DependencyProperty SelectedCapabilitiesProperty =
            DependencyProperty.Register("SelectedCapabilities", typeof(WebcamCapabilities), typeof(ResolutionSelector), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });

        public WebcamCapabilities SelectedCapabilities
        {
            get
            {
                return (WebcamCapabilities)GetValue(SelectedCapabilitiesProperty);
            }
            set
            {
                SetValue(SelectedCapabilitiesProperty, value);
            }
        }

        private static void OnSelectedCameraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            ResolutionSelector instance = d as ResolutionSelector;
            if (instance == null)
            {
                return;
            }
            // A null, empty or whitespace moniker yields an empty list, which clears the
            // selection. Otherwise the current selection is kept if the new list contains it, and
            // if not the first item is taken; for example, a resolution the new webcam does not
            // offer is replaced by that webcam's first capability.
            string webcamMoniker = e.NewValue?.ToString();
            // throws an exception if the webcam is no longer available but that is OK: the user must choose a new one anyway
            IEnumerable<WebcamCapabilities> capabilities = string.IsNullOrWhiteSpace(webcamMoniker) ? new List<WebcamCapabilities>() : WebcamCapabilities.GetValidCapabilities(webcamMoniker);
            if (!capabilities.Any())
            {
                instance.SelectedCapabilities = null;
            }
            else if (!capabilities.Contains(instance.SelectedCapabilities))
            {
                instance.SelectedCapabilities = capabilities.First();
            }
            instance.ResolutionComboBox.ItemsSource = capabilities;
        }
        #endregion

        #region constructors
        public ResolutionSelector()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// The handler is attached on load and detached on unload, so combo box changes while the
        /// control is unloaded raise nothing.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ResolutionComboBox.SelectionChanged += PropertyChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ResolutionComboBox.SelectionChanged -= PropertyChanged;
        }
        #endregion constructors

        #region events
        // change notification event
        public event EventHandler<ResolutionSelectionEventArgs> SelectionChanged;
        #endregion events

        #region event handlers
        private void PropertyChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selected item, as when the list has been emptied, raises no event.
            WebcamCapabilities caps = (sender as ComboBox)?.SelectedItem as WebcamCapabilities;
            if (caps != null)
            {
                SelectionChanged?.Invoke(this, new ResolutionSelectionEventArgs(caps));
            }
        }
        #endregion event handlers
    }
}
