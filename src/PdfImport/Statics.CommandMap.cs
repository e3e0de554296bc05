/*
 * Creates one shared instance of each dialog command and a table that maps each command, used as
 * an ICommand, to the same object used as its ICommandHandlers. A caller holding only the command
 * can then reach its execute and can-execute handlers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Commands = Autodesk.AutoCAD.Underlay.PdfImport.Commands;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal static partial class Statics
    {
        public static Commands.AcceptCommand
            AcceptCommand = new Commands.AcceptCommand();
        public static Commands.BrowseFileCommand
            BrowseFileCommand = new Commands.BrowseFileCommand();
        public static Commands.CancelCommand
            CancelCommand = new Commands.CancelCommand();
        public static Commands.HelpCommand
            HelpCommand = new Commands.HelpCommand();
        public static Commands.OptionsCommand
            OptionsCommand = new Commands.OptionsCommand();
        public static Commands.SetFocusCommand
            SetFocusCommand = new Commands.SetFocusCommand();
        /// <summary>
        /// The command fields above must stay declared before this initializer, because static
        /// initializers run in textual order and a still-null key would make the dictionary
        /// initializer throw. Each command is both key and value, so each type must implement both
        /// interfaces.
        /// </summary>
        public static Dictionary<ICommand, ICommandHandlers>
            CommandMap { get; private set; } = new Dictionary<ICommand, ICommandHandlers>()
            {
                [AcceptCommand] = AcceptCommand,
                [BrowseFileCommand] = BrowseFileCommand,
                [CancelCommand] = CancelCommand,
                [HelpCommand] = HelpCommand,
                [OptionsCommand] = OptionsCommand,
                [SetFocusCommand] = SetFocusCommand
            };
    }
}
