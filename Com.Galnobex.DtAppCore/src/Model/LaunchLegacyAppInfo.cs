using System.Text.Json.Serialization;
using Com.Galnobex.DtAppCore.Interfaces.Model;

namespace Com.Galnobex.DtAppCore.Model
{
    /// <summary>
    /// Information needed to launch the legacy integration browser.
    /// </summary>
    public class LaunchLegacyAppInfo : ILaunchLegacyAppInfo
    {
        #region Implementation of ILaunchLegacyAppInfo

        /// <summary>
        /// Gets or sets the launch URL.
        /// </summary>
        [JsonPropertyName("launchUrl")]
        public string LaunchUrl { get; set; }

        /// <summary>
        /// Gets or sets the callback URL.
        /// </summary>
        [JsonPropertyName("callbackUrl")]
        public string CallbackUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show browser controls.
        /// </summary>
        [JsonPropertyName("showControls")]
        public bool ShowControls { get; set; }

        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        [JsonPropertyName("windowTitle")]
        public string WindowTitle { get; set; }

        #endregion
    }
}
