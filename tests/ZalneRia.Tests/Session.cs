using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using CadHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalneRia.Tests
{
    // Types sessions at the stand-in host's command line with the plug-in loaded, as a user does.
    internal static class Session
    {
        static Session()
        {
            Host.LoadPlugin(typeof(Autodesk.AutoCAD.Underlay.Commands).Assembly);
        }

        // A new drawing, then the lines typed at the command line; returns what the command line showed.
        public static string Run(params string[] lines)
        {
            Host.NewDrawing();
            return Continue(lines);
        }

        // The lines typed in the current drawing.
        public static string Continue(params string[] lines) => Call(Host.RunCommandLoop, lines);

        // Calls the plug-in as the host does, in the current drawing, with the lines typed at its prompts.
        public static string Call(Action call, params string[] lines)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            Console.SetOut(output);
            try
            {
                call();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        // The objects of type T in the current space.
        public static T[] Entities<T>() where T : Entity
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
            }
        }

        // Runs the action on the dialog whose class has the given name, once it shows.
        public static void OnDialog(string className, Action<Form> action)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>()
                    .LastOrDefault(f => f.GetType().Name == className && f.Visible);
                if (form == null)
                    return;
                timer.Dispose();
                try
                {
                    action(form);
                }
                catch (Exception error)
                {
                    Console.WriteLine(error);
                    form.Close();
                }
            };
            timer.Start();
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }
}
