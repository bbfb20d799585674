using System;
using System.Configuration;

namespace elletor.core.Properties
{
    /// <summary>
    /// The add-in's user settings, kept per user and written with Save().
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The refresh token of the last login; empty when nobody is logged in.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string refreshToken
        {
            get => (string)this[nameof(refreshToken)];
            set => this[nameof(refreshToken)] = value;
        }

        /// <summary>"Não mostrar novamente": silences the account notices.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool stopNotification
        {
            get => (bool)this[nameof(stopNotification)];
            set => this[nameof(stopNotification)] = value;
        }

        /// <summary>The day the last account notice was shown.</summary>
        [UserScopedSetting, DefaultSettingValue("2000-01-01")]
        public DateTime lastDayExhibited
        {
            get => (DateTime)this[nameof(lastDayExhibited)];
            set => this[nameof(lastDayExhibited)] = value;
        }

        /// <summary>The base address of the product's web API.</summary>
        [UserScopedSetting, DefaultSettingValue("https://api.elletor.example/")]
        public string apiUrl
        {
            get => (string)this[nameof(apiUrl)];
            set => this[nameof(apiUrl)] = value;
        }

        /// <summary>The host of the downloads that AddConnectionImages fetches.</summary>
        [UserScopedSetting, DefaultSettingValue("https://downloads.example/")]
        public string downloadsUrl
        {
            get => (string)this[nameof(downloadsUrl)];
            set => this[nameof(downloadsUrl)] = value;
        }

        /// <summary>The host of the view templates that ViewUtils imports.</summary>
        [UserScopedSetting, DefaultSettingValue("https://templates-storage.example/")]
        public string templatesStorageUrl
        {
            get => (string)this[nameof(templatesStorageUrl)];
            set => this[nameof(templatesStorageUrl)] = value;
        }

        /// <summary>The host of the logos that the pump PDF carries.</summary>
        [UserScopedSetting, DefaultSettingValue("https://assets.example/")]
        public string assetsUrl
        {
            get => (string)this[nameof(assetsUrl)];
            set => this[nameof(assetsUrl)] = value;
        }
    }
}
