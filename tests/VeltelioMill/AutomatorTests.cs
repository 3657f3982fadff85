/*
 * Drives the Automator the way a caller builds a milling project. It sets the project folder,
 * block, fixtures and boundaries, adds top-level parts with their files, then writes the project
 * XML and reads it back. Every setter that takes a file path returns false when that file is
 * missing, and only accepted items reach the XML. add_top_level_part follows
 * initialise_output_data_creation and needs a valid project directory, or it returns null.
 * create_output_data groups the parts into methods by template file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DentMILLAutomator;
using Veltelio.Mill;
using Xunit;

namespace Tests.VeltelioMill
{
    public class AutomatorTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mill-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with an empty project.
        /// </summary>
        private readonly Automator _automator = new Automator();

        public AutomatorTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private string NewFile(string name)
        {
            // The file's content is its own name, just enough for it to exist when a setter checks
            // the path.
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, name);
            return path;
        }

        private XElement WriteAndRead()
        {
            // write_xml writes ProjectFileName into the project folder, which need not exist
            // before set_project_directory is called.
            _automator.write_xml();
            return XDocument.Load(Path.Combine(_dir, "project", DentMILLAutomatorProject.ProjectFileName)).Root;
        }

        [Fact]
        public void SetUp_TakesExistingFilesAndABadDirectoryClearsTheProject()
        {
            string block = NewFile("block.dmt");
            Assert.True(_automator.set_project_directory(Path.Combine(_dir, "project")));
            Assert.True(_automator.set_block(block));
            // A refused block leaves the earlier block in place, as the BlockModel path shows
            // below.
            Assert.False(_automator.set_block(Path.Combine(_dir, "missing.dmt")));
            Assert.True(_automator.set_fixture("Fixture1", NewFile("fixture.dmt")));
            Assert.False(_automator.set_fixture("Fixture2", Path.Combine(_dir, "missing.dmt")));
            Assert.True(_automator.add_boundary("Boundary1", "bnd", NewFile("boundary.dmt")));
            // An empty path is refused just like a missing file.
            Assert.False(_automator.add_boundary("Boundary2", "bnd2", ""));

            XElement project = WriteAndRead();
            Assert.Equal(block, (string)project.Element("BlockModel").Attribute("Path"));
            XElement fixture = project.Element("ModelFile");
            // set_fixture has no separate display name: the fixture's name is used for both names,
            // and the level is always "Fixture".
            Assert.Equal(new[] { "Fixture1", "Fixture1", "Fixture" },
                new[] { (string)fixture.Attribute("Name"), (string)fixture.Attribute("NameInPowerMILL"), (string)fixture.Attribute("LevelInPowerMILL") });
            Assert.Equal("bnd", (string)project.Element("BoundaryFile").Attribute("NameInPowerMILL"));
            // The refused fixture and boundary add nothing, so only one of each is written.
            Assert.Single(project.Elements("ModelFile"));
            Assert.Single(project.Elements("BoundaryFile"));

            // A project file that cannot be written fails the call.
            Assert.True(_automator.set_project_directory(Path.Combine(block, "project")));
            // set_project_directory accepted a folder below a file, so the failure only surfaces
            // when the file is written, as an IOException rather than a false result.
            Assert.ThrowsAny<IOException>(() => _automator.write_xml());

            // An empty directory is refused and clears the project, so the block, a boundary and a
            // new part are then all refused even with existing files.
            Assert.False(_automator.set_project_directory(""));
            Assert.False(_automator.set_block(block));
            Assert.False(_automator.add_boundary("Boundary1", "bnd", block));
            _automator.initialise_output_data_creation();
            Assert.Null(_automator.add_top_level_part("Part1", "t1", "m1"));
        }

        [Fact]
        public void TopLevelPart_KeepsItsFilesWorkplanesAndImplants()
        {
            Assert.True(_automator.set_project_directory(Path.Combine(_dir, "project")));
            _automator.initialise_output_data_creation();
            // The part object receives its own files, workplanes and implants.
            ITopLevelPart part = _automator.add_top_level_part("Crown1", "t1", "m1");

            Assert.True(part.create_model_file("Model1", "crown", "Parts", NewFile("crown.dmt")));
            Assert.False(part.create_model_file("Model2", "crown2", "Parts", Path.Combine(_dir, "missing.dmt")));
            Assert.True(part.create_boundary_file("Boundary1", "crown_bnd", NewFile("crown_boundary.dmt")));
            Assert.True(part.create_pattern_file("Pattern1", "crown_pat", NewFile("crown_pattern.pic")));
            // A block caps model takes no display name and is written with Template "BlockCaps"
            // after the plain models.
            Assert.True(part.create_block_caps_model_file("Caps1", NewFile("caps.dmt")));
            // A prepline pattern is written with Template "PreplinePattern" in place of a display
            // name.
            Assert.True(part.create_prepline_pattern_file("Prep1", NewFile("prep.pic")));
            // The arrays are origin, X, Y and Z, each written as space-separated numbers.
            Assert.True(part.create_workplane_data("Workplane1", "wp", new double[] { 1, 2, 3 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, 0, 1 }));
            // The third number is written as CboreOffset, and the workplane is referred to by
            // name.
            Assert.True(part.create_implant_sub_part("Implant1", "RN", 0.5, 1, 0.25, "Workplane1"));
            Assert.NotNull(_automator.add_top_level_part("Crown2", "t1", "m1"));

            XElement[] groups = WriteAndRead().Element("Groups").Elements("Group").ToArray();
            // Groups are numbered by the order parts were added, not by part names.
            Assert.Equal(new[] { "Group1", "Group2" }, groups.Select(g => (string)g.Attribute("Name")));
            XElement crown = groups[0].Element("DentMILLTopLevelPart");
            Assert.Equal("Crown1", (string)crown.Attribute("Name"));
            // The plain model shows its display name, while the caps model has none and falls back
            // to its Name.
            Assert.Equal(new[] { "crown", "Caps1" }, crown.Elements("ModelFile").Select(m => (string)m.Attribute("NameInPowerMILL") ?? (string)m.Attribute("Name")));
            Assert.Equal("BlockCaps", (string)crown.Elements("ModelFile").Last().Attribute("Template"));
            Assert.Equal("Parts", (string)crown.Element("ModelFile").Attribute("LevelInPowerMILL"));
            Assert.Equal("crown_bnd", (string)crown.Element("BoundaryFile").Attribute("NameInPowerMILL"));
            Assert.Equal(new[] { "crown_pat", "PreplinePattern" }, crown.Elements("PatternFile").Select(p => (string)p.Attribute("NameInPowerMILL") ?? (string)p.Attribute("Template")));
            XElement workplane = crown.Element("WorkplaneData");
            Assert.Equal(new[] { "wp", "1 2 3", "0 0 1" }, new[] { (string)workplane.Attribute("NameInPowerMILL"), (string)workplane.Attribute("Origin"), (string)workplane.Attribute("Z") });
            XElement implant = crown.Element("ImplantSubPart");
            Assert.Equal(new[] { "RN", "0.25", "Workplane1" }, new[] { (string)implant.Attribute("ImplantType"), (string)implant.Attribute("CboreOffset"), (string)implant.Attribute("Workplane") });
        }

        [Fact]
        public void CreateOutputData_MakesOneMethodPerTemplateWithTheFirstGroupsMacro()
        {
            Assert.True(_automator.set_project_directory(Path.Combine(_dir, "project")));
            _automator.initialise_output_data_creation();
            // Three parts share two template files; A and C both use t1.ptf.
            _automator.add_top_level_part("A", "t1.ptf", "m1.mac");
            _automator.add_top_level_part("B", "t2.ptf", "m2.mac");
            _automator.add_top_level_part("C", "t1.ptf", "m3.mac");

            // The argument is written back as the Order attribute of OutputData.
            _automator.create_output_data(4);

            XElement project = WriteAndRead();
            XElement[] methods = project.Element("Methods").Elements("Method").ToArray();
            // One method per distinct template, in the order each template is first seen.
            Assert.Equal(2, methods.Length);
            // Relative template and macro names are stored as full paths resolved against the
            // current directory.
            Assert.Equal(Path.GetFullPath("t1.ptf"), (string)methods[0].Attribute("TemplateFile"));
            Assert.Equal(new[] { "Group1", "Group3" }, methods[0].Elements("Group").Select(g => (string)g.Attribute("Name")));
            // The method takes the macro of its first group, so C's m3.mac appears nowhere.
            Assert.Equal(Path.GetFullPath("m1.mac"), (string)methods[0].Element("GroupSingleRunMacro").Attribute("Path"));
            Assert.Equal(new[] { "Group2" }, methods[1].Elements("Group").Select(g => (string)g.Attribute("Name")));
            Assert.Equal(Path.GetFullPath("m2.mac"), (string)methods[1].Element("GroupSingleRunMacro").Attribute("Path"));

            XElement output = project.Element("OutputData");
            Assert.Equal(new[] { "OutputData", "4" }, new[] { (string)output.Attribute("Name"), (string)output.Attribute("Order") });
            // OutputData lists the methods by the names Method1 and Method2, matching the order of
            // the Methods element.
            Assert.Equal(new[] { "Method1", "Method2" }, output.Elements("Method").Select(m => (string)m.Attribute("Name")));
        }
    }
}
