/*
 * Moves the font definition at the selected index one place up or down in the model's list. The
 * abstract base does the shared work: it reads the window from the sender and the model from its
 * DataContext, and it requires an int index parameter. It asks the subclass through CanExecuteCore
 * whether the move is allowed and through GetToIndex where the item goes, then moves the item and
 * selects it at its new index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Autodesk.AutoCAD.Underlay.PdfImport;

namespace Autodesk.AutoCAD.Underlay.PdfShxText.Commands
{
    abstract class MoveFontDefinitionCommand : System.Windows.Input.RoutedUICommand,
        ICommandHandlers
    {
        public void CanExecuteHandler(object sender,
            System.Windows.Input.CanExecuteRoutedEventArgs args)
        {
            bool canExecute = false;
            Window window = null;
            if (Tools.GetAs(ref window, sender))
            {
                ISettingsModel settingsModel = null;
                if (Tools.GetAs(ref settingsModel, window.DataContext))
                {
                    if (args.Parameter is int)
                    {
                        int value = (int)args.Parameter;
                        // Negative indexes such as -1 keep the command disabled without calling
                        // CanExecuteCore, which is why the subclasses can take the index as uint.
                        if (value >= 0)
                        {
                            canExecute = CanExecuteCore(
                                sender, args, settingsModel, (uint)value);
                        }
                    }
                }
            }
            args.CanExecute = canExecute;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args)
        {
            Window window = null;
            if (!Tools.GetAs(ref window, sender))
            {
                return;
            }
            ISettingsModel settingsModel = null;
            if (!Tools.GetAs(ref settingsModel, window.DataContext))
            {
                return;
            }
            if (!(args.Parameter is int))
            {
                return;
            }
            int fromIndex = (int)args.Parameter;

            if (!Tools.Verify(() => fromIndex >= 0))
            {
                return;
            }
            // Execute repeats the range checks on its own parameter; an index equal to Count
            // returns without moving anything.
            if (!Tools.Verify(() => fromIndex < settingsModel.FontDefinitions.Count))
            {
                return;
            }
            int toIndex = this.GetToIndex(fromIndex);
            // GetToIndex is not range-checked here. The result stays in range only because
            // CanExecuteCore disables the command at the list edges; for example, MoveUp at index
            // 0 would give -1.
            settingsModel.FontDefinitions.Move(fromIndex, toIndex);

            // logically moved -- MUST make sure that the view reflects
            // the model changes!
            PdfShxTextSettingsDialog dlg = null;
            if (!Tools.GetAs(ref dlg, sender))
            {
                return;
            }
            // Reselecting at toIndex keeps the moved item selected, so repeated clicks keep moving
            // the same definition.
            dlg.FontListView.SelectedIndex = toIndex;
        }

        //
        // The parameter is an index into settingsModel.FontDefinitions that
        // is guaranteed to be within range.  The result indicates whether
        // the current selection should be moved with this command.
        //
        public abstract bool CanExecuteCore(object sender,
            CanExecuteRoutedEventArgs args, ISettingsModel settingsModel, uint index);

        //
        // fromIndex is guaranteed to be within range.
        //
        // The result is where we should move from position fromIndex.
        //
        public abstract int GetToIndex(int fromIndex);
    }

    class MoveDownCommand : MoveFontDefinitionCommand
    {
        public override bool CanExecuteCore(object sender,
            CanExecuteRoutedEventArgs args, ISettingsModel settingsModel, uint index)
        {
            int defsCount = settingsModel.FontDefinitions.Count;
            // Adding 1 to the uint index yields a uint, and comparing it with the int count widens
            // both to long. With three definitions, index 2 gives 3 < 3, so the last item cannot
            // move down.
            return (index + 1 < defsCount);
        }

        public override int GetToIndex(int fromIndex)
        {
            return fromIndex + 1;
        }
    }

    class MoveUpCommand : MoveFontDefinitionCommand
    {
        public override bool CanExecuteCore(object sender,
            CanExecuteRoutedEventArgs args, ISettingsModel settingsModel, uint index)
        {
            // Moving up is disabled when there is only one definition or the index is 0; for
            // example, index 2 of 3 is allowed and moves the item to 1.
            return settingsModel.FontDefinitions.Count > 1
                && index != 0;
        }

        public override int GetToIndex(int fromIndex)
        {
            return fromIndex - 1;
        }
    }
}
