// Replacement of the DentMILL automation library (not served by any registry): the members that
// VeltelioMill calls. The project keeps what it is given and WriteXML writes it as one XML
// project file. Automate is a plain stand-in: PowerMILL, the CAM program it drives, is not here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PowerMILLAutomator;
using Veltelio.FileSystem;

namespace DentMILLAutomator
{
  public class ImplantSubPart
  {
    public ImplantSubPart(string name, string implant_type, double implant_offset, double start_offset, double cbore_offset, string workplane_name)
    {
      Element = new XElement("ImplantSubPart",
        new XAttribute("Name", name),
        new XAttribute("ImplantType", implant_type),
        new XAttribute("ImplantOffset", implant_offset),
        new XAttribute("StartOffset", start_offset),
        new XAttribute("CboreOffset", cbore_offset),
        new XAttribute("Workplane", workplane_name));
    }

    internal XElement Element { get; }
  }

  /// <summary>
  /// A part of a group, with the DentMILL template files and implant sub parts.
  /// </summary>
  public class DentMILLTopLevelPart : Part
  {
    private readonly List<ImplantSubPart> m_implant_sub_parts = new List<ImplantSubPart>();

    public DentMILLTopLevelPart(string name) : base(name) { }

    public ModelFile CreateAbutmentProtectionSurfaceSubGingivaModelFile(string name, File file) { return Template(new ModelFile(name, file), "AbutmentProtectionSurfaceSubGingiva"); }

    public ModelFile CreateAbutmentProtectionSurfacePostModelFile(string name, File file) { return Template(new ModelFile(name, file), "AbutmentProtectionSurfacePost"); }

    public ModelFile CreateBlockCapsModelFile(string name, File file) { return Template(new ModelFile(name, file), "BlockCaps"); }

    public ModelFile CreateExtrudedPreplineSurfaceModelFile(string name, File file) { return Template(new ModelFile(name, file), "ExtrudedPreplineSurface"); }

    public ModelFile CreatePartCapsModelFile(string name, File file) { return Template(new ModelFile(name, file), "PartCaps"); }

    public ModelFile CreatePinCuttingSurfaceModelFile(string name, File file) { return Template(new ModelFile(name, file), "PinCuttingSurface"); }

    public PatternFile CreatePreplinePatternFile(string name, File file) { return Template(new PatternFile(name, file), "PreplinePattern"); }

    public ModelFile CreateSplitSurfaceModelFile(string name, File file) { return Template(new ModelFile(name, file), "SplitSurface"); }

    public ImplantSubPart CreateImplantSubPart(string name, string implant_type, double implant_offset, double start_offset, double cbore_offset, string workplane_name)
    {
      ImplantSubPart implant_sub_part = new ImplantSubPart(name, implant_type, implant_offset, start_offset, cbore_offset, workplane_name);
      m_implant_sub_parts.Add(implant_sub_part);
      return implant_sub_part;
    }

    private T Template<T>(T file, string template) where T : PowerMILLFile
    {
      file.Template = template;
      return Add(file);
    }

    internal override XElement ToXml()
    {
      XElement element = base.ToXml();
      element.Add(m_implant_sub_parts.Select(sub_part => sub_part.Element));
      return element;
    }
  }

  public class DentMILLGroup : Group
  {
    private readonly List<DentMILLTopLevelPart> m_parts = new List<DentMILLTopLevelPart>();

    public DentMILLGroup(string name) : base(name) { }

    public DentMILLTopLevelPart CreateTopLevelPart(string name)
    {
      DentMILLTopLevelPart part = new DentMILLTopLevelPart(name);
      m_parts.Add(part);
      return part;
    }

    internal XElement ToXml()
    {
      return new XElement("Group", new XAttribute("Name", Name), m_parts.Select(part => part.ToXml()));
    }
  }

  /// <summary>
  /// A DentMILL automation project: block, fixture and boundary files, groups of parts, methods and
  /// output data, written into the project directory.
  /// </summary>
  public class DentMILLAutomatorProject
  {
    /// <summary>
    /// The name of the project file that WriteXML writes into the project directory.
    /// </summary>
    public const string ProjectFileName = "DentMILLProject.xml";

    private readonly Directory m_directory;
    private readonly Part m_project_files = new Part("Project");
    private readonly List<XElement> m_output_data = new List<XElement>();

    public DentMILLAutomatorProject(Directory directory)
    {
      m_directory = directory;
    }

    public File BlockModelFile { get; set; }
    public List<DentMILLGroup> Groups { get; } = new List<DentMILLGroup>();
    public List<Method> Methods { get; } = new List<Method>();

    public ModelFile CreateModelFile(string name, File file) { return m_project_files.CreateModelFile(name, file); }

    public BoundaryFile CreateBoundaryFile(string name, File file) { return m_project_files.CreateBoundaryFile(name, file); }

    public DentMILLGroup CreateGroup(string name)
    {
      DentMILLGroup group = new DentMILLGroup(name);
      Groups.Add(group);
      return group;
    }

    public Method CreateMethod(string name, int index, List<Group> groups)
    {
      Method method = new Method(name, index, groups);
      Methods.Add(method);
      return method;
    }

    /// <summary>
    /// Output data: the methods to run, in the given order of output. The option file and the
    /// output workplane name are optional.
    /// </summary>
    public void CreateOutputData(string name, int order, List<Method> methods, File option_file, string workplane_name)
    {
      m_output_data.Add(new XElement("OutputData",
        new XAttribute("Name", name),
        new XAttribute("Order", order),
        option_file == null ? null : new XAttribute("OptionFile", option_file.FullName),
        workplane_name == null ? null : new XAttribute("Workplane", workplane_name),
        methods.Select(method => new XElement("Method", new XAttribute("Name", method.Name)))));
    }

    /// <summary>
    /// Writes everything into ProjectFileName in the project directory, which is created if
    /// needed.
    /// </summary>
    public void WriteXML()
    {
      System.IO.Directory.CreateDirectory(m_directory.FullName);
      new XDocument(new XElement("DentMILLProject",
        BlockModelFile == null ? null : new XElement("BlockModel", new XAttribute("Path", BlockModelFile.FullName)),
        m_project_files.ToXml().Elements(),
        new XElement("Groups", Groups.Select(group => group.ToXml())),
        new XElement("Methods", Methods.Select(method => method.ToXml())),
        m_output_data)).Save(System.IO.Path.Combine(m_directory.FullName, ProjectFileName));
    }

    /// <summary>
    /// Stand-in: PowerMILL is not here, so this only says so and names the methods it would run.
    /// </summary>
    public void Automate(object powermill)
    {
      Console.WriteLine("PowerMILL is not installed here; the project in " + m_directory.FullName + " is not run.");
      foreach (Method method in Methods)
      {
        Console.WriteLine("Would run " + method.Name + " with template " + (method.TemplateFile == null ? "(none)" : method.TemplateFile.FullName));
      }
    }
  }
}
