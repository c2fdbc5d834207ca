#region Usings

using System.Diagnostics.CodeAnalysis;
using Com.Galnobex.Common.Definitions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

#endregion

namespace Com.Galnobex.DtAppCore.Selectors;

/// <summary>
/// Class used to provide functionality for using the right template for the buttons of a Galnobex message box.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Trivial")]
public class ButtonDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate Normal { get; set; }

    public DataTemplate Accent { get; set; }

    protected override DataTemplate SelectTemplateCore(object item)
    {
        // Anything that is not a MessageButton gets the Normal template.
        if (item is not MessageButton buttonMeta) return Normal;
        return buttonMeta.Accent ? Accent : Normal;
    }
}
