/*
 * Drives the Automator through one fixed job built from seven command-line arguments: project,
 * block, fixture and boundary settings first, then one top-level part with its model, workplane
 * and implant, then output creation, XML writing and automation. Each call that returns a result
 * is echoed to the console.
 */
using System;
using System.IO;
using DentMILLAutomator;
using Veltelio.Mill;

namespace MillExample
{
    /// <summary>
    /// Does the CAD program's part: builds a DentMILL project through the Automator, writes it and
    /// runs it. Usage: MillExample.exe project_dir block fixture boundary model template macro
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other argument count prints the usage and exits with 2, before any Automator is
            // built.
            if (args.Length != 7)
            {
                Console.WriteLine("Usage: MillExample.exe project_dir block fixture boundary model template macro");
                return 2;
            }

            IAutomator automator = new Automator();
            Console.WriteLine("set_project_directory: " + automator.set_project_directory(args[0]));
            Console.WriteLine("set_block: " + automator.set_block(args[1]));
            Console.WriteLine("set_fixture: " + automator.set_fixture("Fixture1", args[2]));
            Console.WriteLine("add_boundary: " + automator.add_boundary("Boundary1", "block_boundary", args[3]));

            // Output data creation starts before the top-level part is added, and
            // create_output_data, write_xml and automate follow only after the part is complete.
            automator.initialise_output_data_creation();
            ITopLevelPart part = automator.add_top_level_part("Crown1", args[5], args[6]);
            Console.WriteLine("create_model_file: " + part.create_model_file("Model1", "crown", "Parts", args[4]));
            Console.WriteLine("create_workplane_data: " + part.create_workplane_data("Workplane1", "crown_wp",
                new double[] { 10, 20, 5 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, 0, 1 }));
            // "Workplane1" is the name given to the workplane created just above, which ties the
            // implant to it.
            Console.WriteLine("create_implant_sub_part: " + part.create_implant_sub_part("Implant1", "Straumann RN", 0.5, 1.0, 0.2, "Workplane1"));

            automator.create_output_data(1);
            automator.write_xml();
            automator.automate();

            // Shows where the project file lies: the absolute form of args[0] joined with the
            // project's fixed file name.
            Console.WriteLine("Project file: " + Path.Combine(Path.GetFullPath(args[0]), DentMILLAutomatorProject.ProjectFileName));
            return 0;
        }
    }
}
