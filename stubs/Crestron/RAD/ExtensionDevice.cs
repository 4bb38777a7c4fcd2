// Stand-in for Crestron's certified-driver framework (extension devices): the base of an extension
// device. It keeps what the host shows (the committed property values, the UI definition, the
// translations, the connection) and lets the host send commands and property values in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public abstract class AExtensionDevice
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public byte Id { get; set; }
        public object DriverData { get; set; }
        public ISerialTransport ConnectionTransport { get; set; }
        public ABaseDriverProtocol DeviceProtocol { get; set; }
        public bool Connected { get; protected set; }
        /// <summary>
        /// The property values as last committed, by key.
        /// </summary>
        public Dictionary<string, object> CommittedValues { get; private set; } = new Dictionary<string, object>();
        public event EventHandler LanguageTranslationsChanged;
        public event EventHandler UiDefinitionChanged;

        /// <summary>
        /// The driver's UI files lie in the driver's own folder.
        /// </summary>
        public string UiFolderPath { get { return Path.GetDirectoryName(GetType().Assembly.Location); } }
        public string UiDefinition { get { return GetUiDefinition(UiFolderPath); } }
        public ReadOnlyDictionary<string, string> LanguageTranslations { get { return GetLanguageTranslations(UiFolderPath, "en-US"); } }

        protected void SetValue(string key, object value)
        {
            lock (_values) _values[key] = value;
        }

        protected void Commit()
        {
            lock (_values) CommittedValues = new Dictionary<string, object>(_values);
        }

        protected void RaiseLanguageTranslationsChangedEvent()
        {
            if (LanguageTranslationsChanged != null) LanguageTranslationsChanged(this, EventArgs.Empty);
        }

        protected void RaiseUiDefinitionChangedEvent()
        {
            if (UiDefinitionChanged != null) UiDefinitionChanged(this, EventArgs.Empty);
        }

        protected virtual ReadOnlyDictionary<string, string> GetLanguageTranslations(string translationsFolderPath, string culture)
        {
            return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());
        }

        protected virtual string GetUiDefinition(string uiFolderPath)
        {
            return File.ReadAllText(Path.Combine(uiFolderPath, "uiDefinition.xml"));
        }

        public abstract IOperationResult DoCommand(string command, params string[] parameters);

        public IOperationResult SetPropertyValue<T>(string propertyKey, T value)
        {
            return SetDriverPropertyValue(propertyKey, value);
        }

        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);

        public virtual void Dispose() { }
    }
}
