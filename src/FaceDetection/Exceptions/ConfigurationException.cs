using System;

namespace Tordavia.FCM.FaceDetection.Exceptions
{
    /// <summary>
    /// Signals an invalid setting, naming the configuration type and the field that failed.
    /// </summary>
    public class ConfigurationException : Exception
    {
        public Type ConfigType { get; private set; }
        public string FieldName { get; private set; }

        public ConfigurationException(Type configType, string fieldName, string message, Exception innerException)
            : base(message, innerException)
        {
            ConfigType = configType;
            FieldName = fieldName;
        }
    }
}
