/*
 * Lets a handler decide whether an executed routed command should be accepted.
 */
using System;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Commands
{
    internal interface IAcceptCommandHandler
    {
        Boolean CanAcceptCommand(Object sender, ExecutedRoutedEventArgs args);
    }
}
