// Stand-in for the Microsoft.mshtml COM interop assembly (Internet Explorer's HTML DOM), which is
// not served here: only IHTMLScriptElement.text, which the lab-ordering browser sets on the script
// elements it injects. The interface keeps the COM identity and dispatch id of the real one, so on
// Windows the cast of a script element's DomElement and the call go through IDispatch as they
// would with mshtml.
using System.Runtime.InteropServices;

namespace mshtml
{
	/// <summary>
	/// A &lt;script&gt; element of an HTML document.
	/// </summary>
	[ComImport]
	[Guid("3050F28B-98B5-11CF-BB82-00AA00BDCE0B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IHTMLScriptElement
	{
		/// <summary>
		/// The script's source text.
		/// </summary>
		[DispId(1006)]
		string text { get; set; }
	}
}
