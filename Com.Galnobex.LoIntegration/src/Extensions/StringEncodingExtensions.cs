using System;
using System.Text;

namespace Com.Galnobex.LoIntegration.Extensions
{
	/// <summary>
	/// Extensions to strings.
	/// </summary>
	public static class StringEncodingExtensions
	{
		/// <summary>
		/// The string's UTF-8 bytes in base64; null stays null.
		/// </summary>
		public static string Encode64(this string self) => self == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(self));
	}
}
