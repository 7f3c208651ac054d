/*
 * Lists the language resources compiled into this assembly's WPF resource set, taking each key
 * under the localization/ prefix and returning its second path segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Tordavia.FCM.Utils
{
    public class LocalizationInfo
    {
        private const string _localizationPrefix = "localization/";

        public static IEnumerable<string> GetAvailableLanguages()
        {
            var resourceSet = new ResourceManager("Tordavia.FCM.g", Assembly.GetExecutingAssembly())
                .GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            var locResources = resourceSet.Cast<DictionaryEntry>().ToDictionary(
                r => r.Key.ToString(),
                r => r.Value.ToString()).Keys.Where(i => i.StartsWith(_localizationPrefix));

            // Example: a key localization/fr-fr.xaml yields fr-fr.xaml, and a deeper key
            // localization/a/b yields just a.
            return locResources.Select(e => e.Split('/')[1]);
        }
    }
}
