/*
 * Registers two lookups with WinRT COM wrapper support when the module loads: one supplies a
 * type's COM interface entries and the other its runtime class name. Only DesktopAppViewModel is
 * recognised. It is exposed through INotifyPropertyChanged and IDisposable. Every other type gets
 * a null result.
 */
namespace WinRT.Galnobex_DesktopGenericHelpers;

using System;
using System.Runtime.CompilerServices;
using static System.Runtime.InteropServices.ComWrappers;

using ABI.System.ComponentModel;

using Com.Galnobex.DtAppCore.ViewModel;

internal static class GlobalVtableLookup
{
    [ModuleInitializer]
    internal static void InitializeGlobalVtableLookup()
    {
        // Registers a delegate to provide the ComInterfaceEntry[] describing the VTables of a type.
        ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);

        // Registers a delegate to provide runtime class name for an object based on its type.
        ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
    }
    /// <summary>
    /// Types are matched by comparing their ToString() names, not by Type identity.
    /// </summary>
    private static ComInterfaceEntry[] LookupVtableEntries(Type type)
    {
        if (type.ToString() == typeof(DesktopAppViewModel).ToString())
        {
            // Each entry pairs an interface IID with the vtable pointer that maps ABI calls onto
            // the managed object.
            ComInterfaceEntry[] entries = new ComInterfaceEntry[] {
                    new ComInterfaceEntry
                    {
                        IID = INotifyPropertyChangedMethods.IID,
                        Vtable = INotifyPropertyChangedMethods.AbiToProjectionVftablePtr,
                    },
                    new ComInterfaceEntry
                    {
                        IID = ABI.System.IDisposableMethods.IID,
                        Vtable = ABI.System.IDisposableMethods.AbiToProjectionVftablePtr,
                    },
                };
            return entries;

        }
        // default! yields null here while suppressing the nullable warning.
        return default!;
    }

    private static string LookupRuntimeClassName(Type type)
    {
        if (type.ToString() == typeof(DesktopAppViewModel).ToString())
        {
            // The reported class name is the INotifyPropertyChanged interface name, not the view
            // model's own type name.
            return "Microsoft.UI.Xaml.Data.INotifyPropertyChanged";
        }
        return default!;
    }
}
