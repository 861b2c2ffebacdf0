namespace BrimeVik.BrimeVik_XamlTypeInfo
{
    using System;


    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Media;

    using global::Microsoft.Maui;
    using global::Microsoft.Maui.Controls;
    using global::Microsoft.Maui.Controls.Xaml;

    using global::Microsoft.UI.Xaml.Data;
    using global::BrimeVik;
    using global::Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;
    internal delegate object Activator();
    internal delegate void AddToCollection (object instance, object item);
    internal delegate void AddToDictionary (object instance, object key, object item);
    internal delegate object BoxInstanceMethod (object instance);
    internal delegate object CreateFromStringMethod (string args);
    internal delegate object Getter (object instance);
    internal delegate void Setter (object instance, object value);
    internal delegate void StaticInitializer ();
}
