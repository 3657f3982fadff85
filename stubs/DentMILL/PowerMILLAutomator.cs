// Replacement of the PowerMILL automation types of the DentMILL automation library (not served by
// any registry): the members that VeltelioMill calls. They keep what they are given, and the
// project writes it out as XML.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Veltelio.FileSystem;
using Veltelio.Geometry;

namespace PowerMILLAutomator
{
  /// <summary>
  /// A file of the project, under a name, as it is loaded into PowerMILL.
  /// </summary>
  public abstract class PowerMILLFile
  {
    protected PowerMILLFile(string name, File file)
    {
      Name = name;
      File = file;
    }

    public string Name { get; }
    public File File { get; }
    public string NameInPowerMILL { get; set; }

    /// <summary>
    /// The DentMILL template role of the file, or null.
    /// </summary>
    internal string Template { get; set; }

    internal virtual XElement ToXml()
    {
      return new XElement(GetType().Name,
        new XAttribute("Name", Name),
        new XAttribute("Path", File.FullName),
        NameInPowerMILL == null ? null : new XAttribute("NameInPowerMILL", NameInPowerMILL),
        Template == null ? null : new XAttribute("Template", Template));
    }
  }

  public class ModelFile : PowerMILLFile
  {
    public ModelFile(string name, File file) : base(name, file) { }

    public string LevelInPowerMILL { get; set; }

    internal override XElement ToXml()
    {
      XElement element = base.ToXml();
      if (LevelInPowerMILL != null)
      {
        element.Add(new XAttribute("LevelInPowerMILL", LevelInPowerMILL));
      }
      return element;
    }
  }

  public class BoundaryFile : PowerMILLFile
  {
    public BoundaryFile(string name, File file) : base(name, file) { }
  }

  public class PatternFile : PowerMILLFile
  {
    public PatternFile(string name, File file) : base(name, file) { }
  }

  public class WorkplaneData
  {
    public WorkplaneData(string name, Workplane workplane)
    {
      Name = name;
      Workplane = workplane;
    }

    public string Name { get; }
    public Workplane Workplane { get; }
    public string NameInPowerMILL { get; set; }

    internal XElement ToXml()
    {
      return new XElement("WorkplaneData",
        new XAttribute("Name", Name),
        NameInPowerMILL == null ? null : new XAttribute("NameInPowerMILL", NameInPowerMILL),
        new XAttribute("Origin", Workplane.Origin),
        new XAttribute("X", Workplane.X),
        new XAttribute("Y", Workplane.Y),
        new XAttribute("Z", Workplane.Z));
    }
  }

  /// <summary>
  /// A named set of parts that methods machine together.
  /// </summary>
  public class Group
  {
    public Group(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  /// <summary>
  /// A part with its model, boundary and pattern files and its workplanes.
  /// </summary>
  public class Part
  {
    protected readonly List<PowerMILLFile> m_files = new List<PowerMILLFile>();
    protected readonly List<WorkplaneData> m_workplanes = new List<WorkplaneData>();

    public Part(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public ModelFile CreateModelFile(string name, File file) { return Add(new ModelFile(name, file)); }

    public BoundaryFile CreateBoundaryFile(string name, File file) { return Add(new BoundaryFile(name, file)); }

    public PatternFile CreatePatternFile(string name, File file) { return Add(new PatternFile(name, file)); }

    public WorkplaneData CreateWorkplaneData(string name, Workplane workplane)
    {
      WorkplaneData workplane_data = new WorkplaneData(name, workplane);
      m_workplanes.Add(workplane_data);
      return workplane_data;
    }

    protected T Add<T>(T file) where T : PowerMILLFile
    {
      m_files.Add(file);
      return file;
    }

    internal virtual XElement ToXml()
    {
      return new XElement(GetType().Name, new XAttribute("Name", Name),
        m_files.Select(file => file.ToXml()),
        m_workplanes.Select(workplane => workplane.ToXml()));
    }
  }

  /// <summary>
  /// A machining method: a template, the groups it machines and their single-run macros.
  /// </summary>
  public class Method
  {
    private readonly SortedDictionary<int, File> m_single_run_macros = new SortedDictionary<int, File>();

    public Method(string name, int index, List<Group> groups)
    {
      Name = name;
      Index = index;
      Groups = new List<Group>(groups);
    }

    public string Name { get; }
    public int Index { get; }
    public List<Group> Groups { get; }
    public File TemplateFile { get; set; }

    /// <summary>
    /// The macro that runs once for the group with the given number (from 1) of this method.
    /// </summary>
    public void CreateGroupSingleRunMacro(int group_number, File macro)
    {
      m_single_run_macros[group_number] = macro;
    }

    internal XElement ToXml()
    {
      return new XElement("Method",
        new XAttribute("Name", Name),
        new XAttribute("Index", Index),
        TemplateFile == null ? null : new XAttribute("TemplateFile", TemplateFile.FullName),
        Groups.Select(group => new XElement("Group", new XAttribute("Name", group.Name))),
        m_single_run_macros.Select(macro => new XElement("GroupSingleRunMacro",
          new XAttribute("Group", macro.Key), new XAttribute("Path", macro.Value.FullName))));
    }
  }
}
