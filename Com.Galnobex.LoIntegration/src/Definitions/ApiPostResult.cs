using System;
using System.Text;
using System.Text.Json.Serialization;

namespace Com.Galnobex.LoIntegration.Definitions
{
	/// <summary>
	/// The answer to a post: whether it succeeded, and the JavaScript to inject, base64 encoded.
	/// </summary>
	public class ApiPostResult
	{
		[JsonPropertyName("success")]
		public bool Success { get; set; }

		[JsonPropertyName("javascript")]
		public string Javascript { get; set; }

		/// <summary>
		/// The JavaScript as text, or null when the answer holds none.
		/// </summary>
		public string GetDecodedJavascript()
			=> string.IsNullOrEmpty(Javascript) ? null : Encoding.UTF8.GetString(Convert.FromBase64String(Javascript));
	}
}
