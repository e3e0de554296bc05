/*
 * Pairs the can-execute and execute callbacks that a WPF routed command binding needs.
 */
using System;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal interface ICommandHandlers
    {
        void CanExecuteHandler(Object sender, CanExecuteRoutedEventArgs args);
        void ExecuteHandler(Object sender, ExecutedRoutedEventArgs args);
    }
}
