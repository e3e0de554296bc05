using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
  internal static class CommandTools
  {
    /// <summary>
    /// Bind the command handlers to their command on a bindings collection
    /// </summary>
    /// <param name="bindings"></param>
    /// <param name="commandMap"></param>
    public static void BindCommands(CommandBindingCollection bindings, Dictionary<ICommand, ICommandHandlers> commandMap)
    {
      foreach (ICommand command in commandMap.Keys)
      {
        ICommandHandlers commandHandlers = commandMap[command];
        bindings.Add(new CommandBinding(command,
          new ExecutedRoutedEventHandler(commandHandlers.ExecuteHandler),
          new CanExecuteRoutedEventHandler(commandHandlers.CanExecuteHandler)));
      }
    }

    /// <summary>
    /// Remove the command handlers from a command binding collection
    /// </summary>
    /// <param name="bindings"></param>
    /// <param name="commandMap"></param>
    public static void UnbindCommands(CommandBindingCollection bindings, Dictionary<ICommand, ICommandHandlers> commandMap)
    {
      List<CommandBinding> toRemove = new List<CommandBinding>();
      foreach (CommandBinding command in bindings)
      {
        if (commandMap.ContainsKey(command.Command))
        {
          toRemove.Add(command);
        }
      }

      foreach (CommandBinding binding in toRemove)
      {
        bindings.Remove(binding);
      }
    }
  }
}
