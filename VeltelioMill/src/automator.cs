using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Veltelio.Geometry;
using Veltelio.FileSystem;

using PowerMILLAutomator;
using DentMILLAutomator;

namespace Veltelio.Mill
{
  [ComVisible(true)]
  [ClassInterfaceAttribute(ClassInterfaceType.None)]
  [GuidAttribute("AE2375F4-C382-3C93-9825-5D311698D226")]
  public class Automator : IAutomator
  {
    private DentMILLAutomatorProject m_automator_project;
    private List<Group> m_groups;

    /// <summary>
    /// Constructor of the object.
    /// </summary>
    public Automator()
    {
    }

    /// <summary>
    /// Set the output and project file directory.
    /// </summary>
    public bool set_project_directory(string path)
    {
      Directory project_directory = null;
      try
      {
        // A bad path only writes the exception message to the console. The method then reports the
        // failure as false instead of throwing.
        project_directory = new Directory(path);
      }
      catch (Exception e)
      {
        System.Console.WriteLine(e.Message);
      }

      // A failed call clears the previous project, so every later setter then does nothing and
      // returns false until a valid directory is set.
      m_automator_project = null;
      if (project_directory != null)
      {
        m_automator_project = new DentMILLAutomatorProject(project_directory);
      }

      return (m_automator_project != null);
    }

    /// <summary>
    /// Set the oversize block.
    /// </summary>
    public bool set_block(string model_path)
    {
      bool success = false;

      if (m_automator_project != null)
      {
        File block_model_file = null;
        try
        {
          block_model_file = new File(model_path);
        }
        catch (Exception e)
        {
          System.Console.WriteLine(e.Message);
        }

        // The block is accepted only when the file already exists on disk. A missing file leaves
        // any earlier block in place and returns false.
        if ((block_model_file != null) && block_model_file.Exists)
        {
          m_automator_project.BlockModelFile = block_model_file;
          success = true;
        }
      }

      return (success);
    }

    /// <summary>
    /// Create a model file.
    /// </summary>
    public bool set_fixture(string name, string model_path)
    {
      bool success = false;

      if (m_automator_project != null)
      {
        File fixture_model_file = null;
        try
        {
          fixture_model_file = new File(model_path);
        }
        catch (Exception e)
        {
          System.Console.WriteLine(e.Message);
        }

        if ((fixture_model_file != null) && fixture_model_file.Exists)
        {
          // The fixture is placed on the "Fixture" level and given the same name in PowerMILL as
          // the name it has in the project.
          ModelFile model_file = m_automator_project.CreateModelFile(name, fixture_model_file);
          if (model_file != null)
          {
            model_file.LevelInPowerMILL = "Fixture";
            model_file.NameInPowerMILL = name;
            success = true;
          }
        }
      }

      return (success);
    }

    /// <summary>
    /// Create a boundary file.
    /// </summary>
    public bool add_boundary(string name, string name_in_powermill, string path)
    {
      bool success = false;

      if (m_automator_project != null)
      {
        File boundary_file = null;
        try
        {
          boundary_file = new File(path);
        }
        catch (Exception e)
        {
          System.Console.WriteLine(e.Message);
        }

        if ((boundary_file != null) && boundary_file.Exists)
        {
          BoundaryFile new_boundary_file = m_automator_project.CreateBoundaryFile(name, boundary_file);
          if (new_boundary_file != null)
          {
            new_boundary_file.NameInPowerMILL = name_in_powermill;
            success = true;
          }
        }
      }

      return (success);
    }

    /// <summary>
    /// Create template details.
    /// </summary>
    public ITopLevelPart add_top_level_part(string name, string template_path, string macro_path)
    {
      TopLevelPart top_level_part = null;

      if (m_automator_project != null)
      {
        // Group names count the project's existing groups plus one, so the first part becomes
        // "Group1". m_groups is cleared separately, so after another initialise call the names
        // keep counting from the project's total and do not restart.
        int group_index = m_automator_project.Groups.Count + 1;
        string group_name = "Group" + group_index.ToString();

        // Create a group object for this part.
        Group group = new Group(group_name, macro_path, template_path);
        // A constructor never returns null, so this test always passes. The group is recorded in
        // m_groups before the DentMILL group exists, so a failure in CreateGroup leaves a local
        // group with no dentmill_group set.
        if (group != null)
        {
          // m_groups is only created in initialise_output_data_creation, so that call must come
          // before the first add_top_level_part. Otherwise this Add throws a
          // NullReferenceException.
          m_groups.Add(group);

          // Create the corresponding entry in the DentMILL project.
          DentMILLGroup dmGroup = m_automator_project.CreateGroup(group_name);
          group.dentmill_group = dmGroup;

          // Create the dentmill top level part.
          DentMILLTopLevelPart dm_top_level_part = dmGroup.CreateTopLevelPart(name);
          top_level_part = new TopLevelPart(dm_top_level_part);
        }
      }

      return (top_level_part);
    }

    public void initialise_output_data_creation()
    {
      if (m_groups == null)
      {
        m_groups = new List<Group>();
      }
      else
      {
        m_groups.Clear();
      }
    }

    public void create_output_data(int order)
    {
      if (m_automator_project != null)
      {
        // Methods are rebuilt from the current groups each time this runs. The order argument is
        // passed through unchanged to CreateOutputData.
        List<Method> methods = create_methods();
        m_automator_project.CreateOutputData("OutputData", order, methods, null, null);
      }
    }

    /// <summary>
    /// Write out the project file.
    /// </summary>
    public void write_xml()
    {
      if (m_automator_project != null)
      {
        try
        {
          m_automator_project.WriteXML();
        }
        catch (Exception e)
        {
          // Write and automation errors go to the console and on to the caller; a COM caller gets
          // them as a failed call.
          System.Console.WriteLine(e);
          throw;
        }
      }
    }

    public void automate()
    {
      if (m_automator_project != null)
      {
        try
        {
          m_automator_project.Automate(null);
        }
        catch (Exception e)
        {
          System.Console.WriteLine(e);
          throw;
        }
      }
    }

    /// <summary>
    /// Create a list of methods based on the groups.
    /// </summary>
    private List<Method> create_methods()
    {
      List<Method> methods = new List<Method>();

      // create_methods reads m_groups, so it needs initialise_output_data_creation to have run. It
      // only sees the parts added since the last reset.
      if (m_automator_project != null)
      {
        // Get the unique list of templates.
        List<string> template_paths = new List<string>();
        // Paths are collected in first-seen order with exact, case-sensitive string comparison.
        // Two spellings of the same file therefore give two methods.
        foreach (Group group in m_groups)
        {
          string template_path = group.template_path;
          if (!template_paths.Contains(template_path))
          {
            template_paths.Add(template_path);
          }
        }

        // Create methods.
        foreach (string template_path in template_paths)
        {
          string macro_path = null;
          List<PowerMILLAutomator.Group> method_groups = new List<PowerMILLAutomator.Group>();
          foreach (Group group in m_groups)
          {
            // Every group sharing this template goes into a single method. The macro comes from
            // the first such group only, so later groups' macro_path values are ignored. For
            // example, groups A(t1,m1), B(t2,m2) and C(t1,m3) give Method(t1, m1) holding A and C,
            // then Method(t2, m2) holding B.
            if (template_path == group.template_path)
            {
              method_groups.Add(group.dentmill_group);
              if (macro_path == null)
              {
                macro_path = group.macro_path;
              }
            }
          }

          // Method numbers follow the project's existing method count. Calling create_output_data
          // a second time adds new methods after the earlier ones and does not replace them.
          int method_index = m_automator_project.Methods.Count + 1;
          string method_name = "Method" + method_index.ToString();
          Method method = m_automator_project.CreateMethod(method_name, method_index, method_groups);
          if (method != null)
          {
            method.TemplateFile = new File(template_path);
            // A null macro_path passed from add_top_level_part reaches new File here. Unlike the
            // other File constructions in this class, this one is not wrapped in a try.
            method.CreateGroupSingleRunMacro(1, new File(macro_path));
            methods.Add(method);
          }
        }
      }

      return (methods);
    }
  }

  [ClassInterfaceAttribute(ClassInterfaceType.None)]
  [ComVisible(false)]
  public class Group
  {
    private DentMILLGroup m_group;
    private string m_name;
    private string m_macro_path;
    private string m_template_path;

    public Group(string name, string macro_path, string template_path)
    {
      m_name = name;
      m_macro_path = macro_path;
      m_template_path = template_path;
    }

    public DentMILLGroup dentmill_group { get { return (m_group); } set { m_group = value; } }
    public string name { get { return (m_name); } }
    public string macro_path { get { return (m_macro_path); } }
    public string template_path { get { return (m_template_path); } }
  }

  [ClassInterfaceAttribute(ClassInterfaceType.None)]
  [ComVisible(false)]
  public class Part
  {
    protected PowerMILLAutomator.Part m_part;

    public Part(PowerMILLAutomator.Part part)
    {
      m_part = part;
    }

    [ComVisible(false)]
    public PowerMILLAutomator.Part part { get { return (m_part); } }

    /// <summary>
    /// Create a boundary file.
    /// </summary>
    public bool create_boundary_file(string name, string name_in_powermill, string path)
    {
      BoundaryFile boundary_file = null;

      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          boundary_file = m_part.CreateBoundaryFile(name, file);
          if (boundary_file != null)
          {
            boundary_file.NameInPowerMILL = name_in_powermill;
          }
        }
      }

      return (boundary_file != null);
    }

    /// <summary>
    /// Create a model file.
    /// </summary>
    public bool create_model_file(string name, string name_in_powermill, string level_in_powermill, string path)
    {
      ModelFile model_file = null;

      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = m_part.CreateModelFile(name, file);
          if (model_file != null)
          {
            model_file.NameInPowerMILL = name_in_powermill;
            model_file.LevelInPowerMILL = level_in_powermill;
          }
        }
      }

      return (model_file != null);
    }

    /// <summary>
    /// Create a pattern file.
    /// </summary>
    public bool create_pattern_file(string name, string name_in_powermill, string path)
    {
      PatternFile pattern_file = null;

      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          pattern_file = m_part.CreatePatternFile(name, file);
          if (pattern_file != null)
          {
            pattern_file.NameInPowerMILL = name_in_powermill;
          }
        }
      }

      return (pattern_file != null);
    }

    /// <summary>
    /// Create a workplane data object.
    /// </summary>
    public bool create_workplane_data(string name, string name_in_powermill, [MarshalAs(UnmanagedType.LPArray, SizeConst=3)] double[] ori, [MarshalAs(UnmanagedType.LPArray, SizeConst=3)] double[] vx, [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] vy, [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] vz)
    {
      WorkplaneData workplane_data = null;

      if (m_part != null)
      {
        // MM is treated as a value type here, since its elements are assigned without being
        // constructed. Each of vx, vy and vz must hold at least 3 values, or an
        // IndexOutOfRangeException is thrown. The origin array is passed to Point without any
        // conversion.
        MM[] mm_x = new MM[3];
        MM[] mm_y = new MM[3];
        MM[] mm_z = new MM[3];
        for (int i = 0; i < 3; ++i)
        {
          mm_x[i].Value = vx[i];
          mm_y[i].Value = vy[i];
          mm_z[i].Value = vz[i];
        }
        Point origin = new Point(ori);
        Vector vec_x = new Vector(mm_x);
        Vector vec_y = new Vector(mm_y);
        Vector vec_z = new Vector(mm_z);
        Workplane workplane = new Workplane(origin, vec_x, vec_y, vec_z);
        // A constructor never returns null, so this test always passes.
        if (workplane != null)
        {
          workplane_data = m_part.CreateWorkplaneData(name, workplane);
          if (workplane_data != null)
          {
            workplane_data.NameInPowerMILL = name_in_powermill;
          }
        }
      }

      return (workplane_data != null);
    }

    /// <summary>
    /// Returns null when the path cannot form a File. Callers must check for null as well as
    /// Exists.
    /// </summary>
    [ComVisible(false)]
    protected File new_file(string path)
    {
      File file = null;
      try
      {
        file = new File(path);
      }
      catch (Exception e)
      {
        System.Console.WriteLine(e.Message);
      }

      return (file);
    }
  }

  [ClassInterfaceAttribute(ClassInterfaceType.None)]
  [ComVisible(true)]
  public class TopLevelPart : Part, ITopLevelPart
  {
    public TopLevelPart(DentMILLTopLevelPart part) : base(part)
    {
    }

    [ComVisible(false)]
    public DentMILLTopLevelPart top_level_part { get { return ((DentMILLTopLevelPart) m_part); } }

    public bool create_abutment_protection_surface_sub_gingiva_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          // Unlike the Part methods, the template files created here get no PowerMILL name or
          // level from this class.
          model_file = top_level_part.CreateAbutmentProtectionSurfaceSubGingivaModelFile(name, file);
        }
      }

      return (model_file != null);
    }

    public bool create_abutment_protection_surface_post_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = top_level_part.CreateAbutmentProtectionSurfacePostModelFile(name, file);
        }
      }

      return (model_file != null);
    }

    public bool create_block_caps_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = top_level_part.CreateBlockCapsModelFile(name, file);
        }
      }

      return (model_file != null);
    }

    public bool create_extruded_prepline_surface_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = top_level_part.CreateExtrudedPreplineSurfaceModelFile(name, file);
        }
      }

      return (model_file != null);
    }

    public bool create_implant_sub_part(string name, string implant_type, double implant_offset, double start_offset, double cbore_offset, string workplane_name)
    {
      ImplantSubPart implant_sub_part = null;
      if (m_part != null)
      {
        implant_sub_part = top_level_part.CreateImplantSubPart(name, implant_type, implant_offset, start_offset, cbore_offset, workplane_name);
      }

      // Success means only that CreateImplantSubPart returned an object. workplane_name is passed
      // through as given and is not checked against workplanes already created on this part.
      return (implant_sub_part != null);
    }

    public bool create_part_caps_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = top_level_part.CreatePartCapsModelFile(name, file);
        }
      }

      return (model_file != null);
    }

    public bool create_pin_cutting_surface_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = top_level_part.CreatePinCuttingSurfaceModelFile(name, file);
        }
      }

      return (model_file != null);
    }

    public bool create_prepline_pattern_file(string name, string path)
    {
      PatternFile pattern_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          pattern_file = top_level_part.CreatePreplinePatternFile(name, file);
        }
      }

      return (pattern_file != null);
    }

    public bool create_split_surface_model_file(string name, string path)
    {
      ModelFile model_file = null;
      if (m_part != null)
      {
        File file = new_file(path);
        if ((file != null) && file.Exists)
        {
          model_file = top_level_part.CreateSplitSurfaceModelFile(name, file);
        }
      }

      return (model_file != null);
    }
  }

  /// <summary>
  /// COM interface of the Automator.
  /// </summary>
  [ComVisible(true)]
  [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("6bb4e961-d3cd-37f1-b48e-174645b484e7")]
  public interface IAutomator
  {
    /// <summary>
    /// Set the output and project file directory.
    /// </summary>
    bool set_project_directory(string path);

    /// <summary>
    /// Set the block model.
    /// </summary>
    bool set_block(string model_path);

    /// <summary>
    /// Set the fixture model.
    /// </summary>
    bool set_fixture(string name, string model_path);

    /// <summary>
    /// Create a boundary file.
    /// </summary>
    bool add_boundary(string name, string name_in_powermill, string model_path);

    /// <summary>
    /// Create template details.
    /// </summary>
    ITopLevelPart add_top_level_part(string name, string template_path, string macro_path);

    /// <summary>
    /// Must be called before add_top_level_part. It discards earlier groups, but not the groups
    /// already created in the project.
    /// </summary>
    void initialise_output_data_creation();

    /// <summary>
    /// Requires initialise_output_data_creation to have been called, and builds one method per
    /// distinct template path.
    /// </summary>
    void create_output_data(int order);

    /// <summary>
    /// Write out the project file.
    /// </summary>
    void write_xml();

    void automate();
  }

  /// <summary>
  /// COM interface of a top level part.
  /// </summary>
  [ComVisible(true)]
  [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ITopLevelPart
  {
    /// <summary>
    /// Create a boundary file under this part.
    /// </summary>
    bool create_boundary_file(string name, string name_in_powermill, string path);

    /// <summary>
    /// Create a model file under this part.
    /// </summary>
    bool create_model_file(string name, string name_in_powermill, string level_in_powermill, string path);

    /// <summary>
    /// Create a pattern file under this part.
    /// </summary>
    bool create_pattern_file(string name, string name_in_powermill, string path);

    /// <summary>
    /// Create a workplane data object under this part.
    /// </summary>
    bool create_workplane_data([In] string name, string name_in_powermill, [In]  [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] ori, [In]  [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] vx, [In]  [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] vy, [In]  [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] vz);

    /// <summary>
    /// Create the abutment protection surface subgingiva template model file and set the corresponding template attribute.
    /// </summary>
    bool create_abutment_protection_surface_sub_gingiva_model_file(string name, string path);

    /// <summary>
    /// Create the abutment protection surface post template model file and set the corresponding template attribute.
    /// </summary>
    bool create_abutment_protection_surface_post_model_file(string name, string path);

    /// <summary>
    /// Create the block caps template model file and set the corresponding template attribute.
    /// </summary>
    bool create_block_caps_model_file(string name, string path);

    /// <summary>
    /// Create the extruded prepline surface template model file and set the corresponding template attribute.
    /// </summary>
    bool create_extruded_prepline_surface_model_file(string name, string path);

    /// <summary>
    /// Create the implant sub part within this part.
    /// </summary>
    bool create_implant_sub_part(string name, string implant_type, double implant_offset, double start_offset, double cbore_offset, string workplane_name);

    /// <summary>
    /// Create the part caps template model file and set the corresponding template attribute.
    /// </summary>
    bool create_part_caps_model_file(string name, string path);

    /// <summary>
    /// Create the pin cutting surface template model file and set the corresponding template attribute.
    /// </summary>
    bool create_pin_cutting_surface_model_file(string name, string path);

    /// <summary>
    /// Create the prepline pattern template model file and set the corresponding template attribute.
    /// </summary>
    bool create_prepline_pattern_file(string name, string path);

    /// <summary>
    /// Create the split surface template model file and set the corresponding template attribute.
    /// </summary>
    bool create_split_surface_model_file(string name, string path);
  }
}
