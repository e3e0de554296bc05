/*
 * Creates one shared instance of each font-list command and registers it in CommandMap, where
 * every command object serves as both the ICommand key and its own ICommandHandlers value. The
 * settings dialog passes this map to CommandTools when it loads and unloads, so these single
 * instances are bound into, and later removed from, each dialog that opens.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Windows;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Underlay.PdfImport;
using Autodesk.AutoCAD.Underlay.PdfShxText.Commands;

namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    static class Statics
    {
        public static Dictionary<System.Windows.Input.ICommand, ICommandHandlers> CommandMap
        {
            get;
            private set;
        }

        public static Autodesk.AutoCAD.Underlay.PdfShxText.Commands.AddFontsCommand AddFontsCommand = new Commands.AddFontsCommand();
        public static Autodesk.AutoCAD.Underlay.PdfShxText.Commands.MoveDownCommand MoveDownCommand = new Commands.MoveDownCommand();
        public static Autodesk.AutoCAD.Underlay.PdfShxText.Commands.MoveUpCommand MoveUpCommand = new Commands.MoveUpCommand();
        public static Autodesk.AutoCAD.Underlay.PdfShxText.Commands.RemoveFontsCommand RemoveFontsCommand = new Commands.RemoveFontsCommand();
        public static Autodesk.AutoCAD.Underlay.PdfShxText.Commands.ToggleFontDefinitionCommand ToggleFontCommand = new Commands.ToggleFontDefinitionCommand();

        /// <summary>
        /// Field initializers run before this constructor body, so every command instance already
        /// exists when it is added. Dictionary.Add would throw on a repeated key, which cannot
        /// happen here because each field is a distinct object.
        /// </summary>
        static Statics()
        {
            CommandMap = new Dictionary<System.Windows.Input.ICommand, ICommandHandlers>();
            CommandMap.Add(AddFontsCommand, AddFontsCommand);
            CommandMap.Add(MoveDownCommand, MoveDownCommand);
            CommandMap.Add(MoveUpCommand, MoveUpCommand);
            CommandMap.Add(RemoveFontsCommand, RemoveFontsCommand);
            CommandMap.Add(ToggleFontCommand, ToggleFontCommand);
        }
    }
}
