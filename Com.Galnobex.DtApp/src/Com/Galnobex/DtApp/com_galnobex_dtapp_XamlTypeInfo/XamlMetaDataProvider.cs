using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

using System;

namespace Com.Galnobex.DtApp.com_galnobex_dtapp_XamlTypeInfo
{
    /// <summary>
    /// Answers XAML type lookups, by Type or by full name, by passing them to a
    /// XamlTypeInfoProvider that is created on first use. It reports no xmlns definitions.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2406")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public sealed class XamlMetaDataProvider : IXamlMetadataProvider
    {
        private XamlTypeInfoProvider _provider;

        /// <summary>
        /// Creates the provider on first access and reuses that instance for later lookups.
        /// </summary>
        private XamlTypeInfoProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = new XamlTypeInfoProvider();
                }
                return _provider;
            }
        }

        /// <summary>
        /// Marks the Type overload as the default one WinRT callers see, since both overloads take
        /// a single argument.
        /// </summary>
        [global::Windows.Foundation.Metadata.DefaultOverloadAttribute]
        public IXamlType GetXamlType(Type type)
        {
            return Provider.GetXamlTypeByType(type);
        }

        public IXamlType GetXamlType(string fullName) 
        {
            return Provider.GetXamlTypeByName(fullName);
        }

        /// <summary>
        /// Returns an empty array on every call.
        /// </summary>
        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new XmlnsDefinition[0];
        }
    }
}
