using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace Vsip.VSIntegrate
{
  /// <summary>
  /// This class implements a tool window and the GUID is used to register this window
  /// </summary>
  [Guid("DA6942DE-2D17-4a98-9DAD-1C0F5523888F")]
  public class EAWorkItemView : Microsoft.VisualStudio.Shell.ToolWindowPane
  {

    internal WorkItemControl m_Control = null;
    internal static EAWorkItemView m_thisObj;

    /// <summary>
    /// Declaration for the values passed in from C++.
    /// NOTE: THIS MATCHES the defs in VSIntegrate.h
    /// </summary>
    internal enum EnumNodeType
    {
      ntRootNode = 0,
      ntViewNode = 1,
      ntDiagramNode = 2,
      ntPackageNode = 3,
      ntClassNode = 4,
      ntOpNode = 5,
      ntAtNode = 6
    }

    /// <summary>
    /// Standard constructor for the tool window.
    /// </summary>
    public EAWorkItemView() : base(null)
    {
      // Add fusion loader to resolve assemblies

      Trace.WriteLine("EAWorkItemView");

      AppDomain currentDomain = AppDomain.CurrentDomain;
      // The handler is attached before the control is created, so that the work-item client
      // assemblies the control needs can be resolved when it is first built.
      currentDomain.AssemblyResolve +=
          domain_AssemblyResolve;

      try
      {
        // Set the window title.

        Caption = "EA Work Items";
        // Set the image that will appear on the tab of the window frame
        // when docked with an other window
        // The resource ID correspond to the one defined in the resx file
        // while the Index is the offset in the bitmap strip. Each image in
        // the strip being 16x16.

        BitmapResourceID = 301;
        BitmapIndex = 5;

        // The most recently constructed instance is kept here and returned by GetView.
        m_thisObj = this;

        // If construction throws, m_Control is set back to null, and every public member below
        // treats a null control as "no items, nothing to save".
        m_Control = new WorkItemControl();
        if (m_Control != null)
        {
          m_Control.AssignInternal();
        }
      }

      catch (Exception ex)
      {
        m_Control = null;
        Trace.WriteLine("WIV_ex:" + ex.Message);
      }

    }

    // This handler is called only when the common language runtime tries to bind to the assembly and fails.   
    private static Assembly domain_AssemblyResolve(object sender, ResolveEventArgs args)
    {

      //Retrieve the list of referenced assemblies in an array of AssemblyName.
      string strName = args.Name;
      string[] strAssemblyParts = strName.Split(new[] { ',' });
      string strAssemblyName = strAssemblyParts[0];
      // A name without a version (a simple name) gives null here rather than throwing.
      Version objAssemblyVersion = new AssemblyName(strName).Version;
      System.Reflection.Assembly objResolvedAssembly = null;

      // Only the work-item client assemblies are redirected; for any other name the handler
      // returns null and binding fails as usual.
      switch (strAssemblyName)
      {
        case "Microsoft.VisualStudio.TeamFoundation":
        case "Microsoft.TeamFoundation.Client":
        case "Microsoft.TeamFoundation.WorkItemTracking.Client":
        case "Microsoft.TeamFoundation.WorkItemTracking.Controls":
          objResolvedAssembly = LoadVSPrivateAssembly(strAssemblyName, objAssemblyVersion);
          break;
      }

      return objResolvedAssembly;
    }

    /// <summary>
    /// Picks an installed Visual Studio registry key, reads InstallDir from it and loads the
    /// assembly from that folder. Returns null on any failure.
    /// </summary>
    private static Assembly LoadVSPrivateAssembly(string assemblyName, Version assemblyVer)
    {
      Assembly VSPrivateAssembly = null;
      Trace.WriteLine("WIV - Trace");

      try
      {
        var strDTEPath = TeamLink.theTeamLink.GetDTEPath();

        // Each flag records only that the registry value exists and is an int; the value itself is
        // never read.
        Boolean bUseInterface2005 = false; // RegistryKeyNotFound
        Boolean bUseInterface2008 = false; // RegistryKeyNotFound
        Boolean bUseVsProductID2010 = false; // RegistryKeyNotFound
        Boolean bUseVsProductID2012 = false; // RegistryKeyNotFound
        Boolean bUseVsProductID2013 = false; // RegistryKeyNotFound

        RegistryKey objRegistryKey;

        // VS2005 // 
        using (objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                "SOFTWARE\\Microsoft\\VisualStudio\\8.0\\InstalledProducts\\Team Explorer"))
        {
          if ((objRegistryKey != null))
          {
            object UseInterface2005 = objRegistryKey.GetValue("UseInterface"); // Retrieve value from key
            if (UseInterface2005 != null && UseInterface2005 is int)
            {
              bUseInterface2005 = true;
            }
          }
        }

        // VS2008 //
        using (objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                "SOFTWARE\\Microsoft\\VisualStudio\\9.0\\InstalledProducts\\Team Explorer"))
        {
          if ((objRegistryKey != null))
          {
            object UseInterface2008 = objRegistryKey.GetValue("UseInterface"); // Retrieve value from key
            if (UseInterface2008 != null && UseInterface2008 is int)
            {
              bUseInterface2008 = true;
            }
          }
        }

        // VS2010 //
        using (objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                "SOFTWARE\\Microsoft\\VisualStudio\\10.0\\InstalledProducts\\Team Explorer"))
        {
          if ((objRegistryKey != null))
          {
            object UseVsProductID2010 = objRegistryKey.GetValue("UseVsProductID"); // Retrieve value from key
            if (UseVsProductID2010 != null && UseVsProductID2010 is int)
            {
              bUseVsProductID2010 = true;
            }
          }
        }

        // VS2012 //
        // Check for 32-bit registry value
        using (objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\11.0\\InstalledProducts\\Team System Tools for Developers"))
        {
          // Pick up the default registry key if 32-bit not found
          if ((objRegistryKey == null))
          {
            // Check for default registry value
            objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
              "SOFTWARE\\Microsoft\\VisualStudio\\11.0\\InstalledProducts\\Team System Tools for Developers");
          }

          if ((objRegistryKey != null))
          {
            object UseVsProductID2012 = objRegistryKey.GetValue("UseVsProductID"); // Retrieve value from key
            objRegistryKey.Close(); // the default key, opened above, is not the one the using disposes
            if (UseVsProductID2012 != null && UseVsProductID2012 is int)
            {
              bUseVsProductID2012 = true;
            }
          }
        }

        // VS2013 //
        // Check for 32-bit registry value
        using (objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\12.0\\InstalledProducts\\Team System Tools for Developers"))
        {
          // Pick up the default registry key if 32-bit not found
          if ((objRegistryKey == null))
          {
            // Check for default registry value
            objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
              "SOFTWARE\\Microsoft\\VisualStudio\\12.0\\InstalledProducts\\Team System Tools for Developers");
          }

          if ((objRegistryKey != null))
          {
            object UseVsProductID2013 = objRegistryKey.GetValue("UseVsProductID"); // Retrieve value from key
            objRegistryKey.Close(); // the default key, opened above, is not the one the using disposes
            if (UseVsProductID2013 != null && UseVsProductID2013 is int)
            {
              bUseVsProductID2013 = true;
            }
          }
        }

        Trace.WriteLine("Installed 2005=" + bUseInterface2005);
        Trace.WriteLine("Installed 2008=" + bUseInterface2008);
        Trace.WriteLine("Installed 2010=" + bUseVsProductID2010);
        Trace.WriteLine("Installed 2012=" + bUseVsProductID2012);
        Trace.WriteLine("Installed 2013=" + bUseVsProductID2013);

        var objDTE = (EnvDTE80.DTE2)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE));

        Boolean oldMethod = false;
        //checks if the DTE of visual studio has been set or not. If it has no installation of visual studio was found
        if (objDTE != null)
        {
          try
          {
            Trace.WriteLine(objDTE.Version + "-" + assemblyVer.Major);

            // Try Alternate DTE2 versions if the one chosen for execution does not give the assembly
            if (assemblyVer.Major != Convert.ToSingle(objDTE.Version))
            {

              // Versions 8 and 9 are chosen only when the request asks for exactly that major
              // version. Otherwise the earliest installed of 10, 11 and 12 wins, whatever version
              // was asked for.
              if (assemblyVer.Major == 8 && bUseInterface2005 != false)
              {
                Trace.WriteLine("Use version 8 Assemblies");
                strDTEPath = "Software\\Microsoft\\VisualStudio\\8.0";
              }
              else if (assemblyVer.Major == 9 && bUseInterface2008 != false)
              {
                Trace.WriteLine("Use version 9 Assemblies");
                strDTEPath = "Software\\Microsoft\\VisualStudio\\9.0";
              }
              else if (bUseVsProductID2010)
              {
                Trace.WriteLine("Use version 10 Assemblies");
                strDTEPath = "Software\\Microsoft\\VisualStudio\\10.0";
              }
              else if (bUseVsProductID2012)
              {
                Trace.WriteLine("Use version 11 Assemblies");
                strDTEPath = "Software\\Microsoft\\VisualStudio\\11.0";
              }
              else if (bUseVsProductID2013)
              {
                Trace.WriteLine("Use version 12 Assemblies");
                strDTEPath = "Software\\Microsoft\\VisualStudio\\12.0";
              }
            }
          }
          catch
          {
            // Reached when objDTE.Version cannot be converted to a number, among other failures.
            Trace.WriteLine(string.Format("Defaulting to old method ({0})", objDTE.Version));
            oldMethod = true;
          }
        }
        else
        {
          oldMethod = true;
        }

        if (oldMethod)
        {
          // Determine if the version to be loaded needs to be changed based on installed versions
          if (bUseInterface2005)
          {
            Trace.WriteLine("Use version 8 Assemblies");
            strDTEPath = "Software\\Microsoft\\VisualStudio\\8.0";
          }
          else if (bUseInterface2008)
          {
            Trace.WriteLine("Use version 9 Assemblies");
            strDTEPath = "Software\\Microsoft\\VisualStudio\\9.0";
          }
          else if (bUseVsProductID2010)
          {
            Trace.WriteLine("Use version 10 Assemblies");
            strDTEPath = "Software\\Microsoft\\VisualStudio\\10.0";
          }
          else if (bUseVsProductID2012)
          {
            Trace.WriteLine("Use version 11 Assemblies");
            strDTEPath = "Software\\Microsoft\\VisualStudio\\11.0";
          }
          else if (bUseVsProductID2013)
          {
            Trace.WriteLine("Use version 12 Assemblies");
            strDTEPath = "Software\\Microsoft\\VisualStudio\\12.0";
          }
        }

        // Open the VS key
        using (objRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strDTEPath))
        {
          if ((objRegistryKey != null))
          {
            object installDir = objRegistryKey.GetValue("InstallDir");	// Retrieve value from key
            if (installDir != null && installDir is string)
            {
              string vsDir = installDir as string;
              string privateAssemblyDir = Path.Combine(vsDir, "PrivateAssemblies");
              string assemblyPath = Path.Combine(privateAssemblyDir, assemblyName + ".dll");

              //In VS 2010, the TFS clients are contained within ReferenceAssemblies instead of PrivateAssemblies directory
              try
              {
                // When the DLL is not in PrivateAssemblies, ReferenceAssemblies\v2.0 is tried.
                // LoadFile then throws if it is missing there too, and null is returned.
                if (!File.Exists(assemblyPath))
                {
                  privateAssemblyDir = Path.Combine(vsDir, @"ReferenceAssemblies\v2.0");
                  assemblyPath = Path.Combine(privateAssemblyDir, assemblyName + ".dll");
                }

                // LoadFile loads from that exact path, without probing the usual load folders.
                VSPrivateAssembly = System.Reflection.Assembly.LoadFile(assemblyPath);
                Trace.WriteLine("Loaded Assesmbly:" + assemblyPath);
              }

              catch (Exception)
              {
                return null;
              }
            }
            else
            {
              Trace.WriteLine("VS InstallDir value is missing or invalid");
            }
          }
          else
          {
            Trace.WriteLine("Could not open VS registry key");
          }
        }
      }
      catch
      {
        VSPrivateAssembly = null;
      }
      return VSPrivateAssembly;
    }

    public static EAWorkItemView GetView()
    {
      return m_thisObj;
    }


    public override IWin32Window Window
    {
      get { return m_Control; }
    }

    /// <summary>
    /// Returns whether the WIV is in edit mode or not
    /// </summary>
    public bool IsEditMode
    {
      get
      {
        if (m_Control == null)
        {
          return false;
        }
        else
        {
          return m_Control.EditMode;
        }
      }
      set
      {
        if (m_Control != null)
        {
          m_Control.EditMode = value;
        }
      }
    }

    public bool IsDirty()
    {
      if (m_Control != null)
      {
        return m_Control.IsDirty();
      }
      else
      {
        return false;
      }
    }

    public bool SaveWorkItems()
    {
      if (m_Control == null)
      {
        // With no control there is nothing to save, so this reports success.
        return true;
      }
      return m_Control.SaveWorkItems();
    }


    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        IVsWindowFrame frame = (IVsWindowFrame)this.Frame;
        if (null != frame)
        {
          // The flag value is passed through to CloseFrame unchanged.
          frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_SaveIfDirty);
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Display the Tagged Values selected in the diagram
    /// </summary>
    /// <param name="listItems"></param>
    public void DisplayItems(System.Collections.Generic.List<EA.TaggedValue> listItems)
    {
      if (m_Control != null)
      {
        m_Control.SetItem(listItems);
      }
    }

    public void CreateNewItem(String strType)
    {
      if (m_Control != null)
      {
        m_Control.CreateNewItem(strType);
      }
    }

    public bool PromptForSave()
    {
      if (m_Control == null)
      {
        // With no control there is nothing unsaved, so callers may proceed as if the user agreed.
        return true;
      }
      return m_Control.PromptForSave();
    }

    /// <summary>
    /// Set the current EA Element\Package id.
    /// The work items will be linked to this ElementID\PackageID
    /// </summary>
    /// <param name="ElementID"></param>
    public void SetId(int ElementID, int nEleType)
    {
      // The integer comes from native code and must match EnumNodeType; values outside the enum
      // fall to the default branch.
      EnumNodeType nodeType = (EnumNodeType)nEleType;
      if (m_Control != null)
      {
        switch (nodeType)
        {
          // Root, view and package nodes link work items to a package; every other node type links
          // to an element.
          case EnumNodeType.ntRootNode:
          case EnumNodeType.ntViewNode:
          case EnumNodeType.ntPackageNode:
            m_Control.SetPackageId(ElementID);
            break;
          default:
            m_Control.SetElementId(ElementID);
            break;
        }
      }
    }

    /// <summary>
    /// Enables\Disables the create drop down 
    /// based on the what tree item has been selected
    /// </summary>
    public void EnableDisableToolbarBtns(bool bEnableCreate)
    {
      if (m_Control != null)
      {
        m_Control.EnableDisableToolbarBtns(bEnableCreate);
      }
    }

  }
}
