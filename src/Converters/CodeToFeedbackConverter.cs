/*
 * Turns an ErrorCode into a localized feedback string for WPF bindings. Each converter instance
 * loads the English message dictionary as a fallback and reads the available languages into static
 * fields, so all instances share them. On each conversion it compares the main window's language
 * tag with the last one seen. If the tag has changed, it merges that language's message dictionary
 * into the application resources, or removes the one it merged when the language is not available.
 * Lookup then tries the application resources, then the English fallback, then the Unspecified
 * message.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using Tordavia.FCM.Utils;
using Tordavia.FCM.FaceDetection;
using System.Collections.Generic;
using System.Resources;

namespace Tordavia.FCM.Converters
{
    internal class CodeToFeedbackConverter : IValueConverter
    {
        /// <summary>
        /// Holds language tags that Convert checks against the lowercased window language tag.
        /// </summary>
        private static List<string> _internalLanguajes;
        private static string _currentLanguage;
        /// <summary>
        /// The language dictionary this converter merged into the application resources, kept so it
        /// can be removed on the next language change; null when none is merged.
        /// </summary>
        private static ResourceDictionary _resourceDictionary;
        private static ResourceDictionary _fallbackDictionary;

        public CodeToFeedbackConverter()
        {
            try
            {
                _fallbackDictionary = new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/Tordavia.FCM;component/Localization/en/Messages.xaml")
                };
            }
            catch
            {
                // Construction fails when the English dictionary cannot be loaded, because Convert
                // uses it as the last lookup step.
                throw new MissingManifestResourceException("Default localization resource not found");
            }
            _internalLanguajes = LocalizationInfo.GetAvailableLanguages().ToList();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if (value.GetType() != typeof(ErrorCode))
            {
                throw new System.InvalidOperationException("value is not a string");
            }

            // string.Format writes an enum by its member name, so the key is FCMMessage_ followed
            // by the ErrorCode's name.
            string localizationKey = string.Format("FCMMessage_{0}", value);

            string languageCode = Application.Current.MainWindow.Language.IetfLanguageTag;

            // Dictionaries are swapped only when the tag differs from the last one, so repeated
            // conversions in the same language do no resource work.
            if (_currentLanguage != languageCode)
            {
                if (_internalLanguajes.Contains(languageCode.ToLower()))
                {
                    LoadResourceDictionary(languageCode);
                }
                else
                {
                    ClearCurrentDictionary();
                }
                _currentLanguage = languageCode;
            }

            // TryFindResource searches the application resources, including the merged language
            // dictionary, and returns null when the key is absent.
            string localizedValue = (string)Application.Current.TryFindResource(localizationKey);
            if (localizedValue == null)
            {
                if (_fallbackDictionary.Contains(localizationKey))
                {
                    localizedValue = _fallbackDictionary[localizationKey].ToString();
                }
                else
                {
                    localizedValue = (string)Application.Current.TryFindResource("FCMMessage_Unspecified");
                    if (localizedValue == null)
                    {
                        localizedValue = _fallbackDictionary["FCMMessage_Unspecified"].ToString();
                    }
                }
            }
            return localizedValue;
        }

        private static void LoadResourceDictionary(string langCode)
        {
            var resourceDictionary = new ResourceDictionary();
            try
            {
                var dictionaryUri = string.Format("pack://application:,,,/Tordavia.FCM;component/Localization/{0}/Messages.xaml", langCode);
                resourceDictionary.Source = new Uri(dictionaryUri);
                LoadResourceDictionary(resourceDictionary);
            }
            catch
            {
                throw new MissingManifestResourceException("Default localization resource not found");
            }

        }

        /// <summary>
        /// Adds the new dictionary before removing the previous one; on the first load the previous
        /// one is null and nothing is removed.
        /// </summary>
        private static void LoadResourceDictionary(ResourceDictionary resourceDictionary)
        {
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            Application.Current.Resources.MergedDictionaries.Remove(_resourceDictionary);
            _resourceDictionary = resourceDictionary;
        }

        private static void ClearCurrentDictionary()
        {
            if(_resourceDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_resourceDictionary);
                _resourceDictionary = null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
