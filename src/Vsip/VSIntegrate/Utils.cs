using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
// Prevent name clashes
using VSMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using VSMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using VSMessageBoxResult = System.Windows.Forms.DialogResult;
using EA;

namespace Vsip.VSIntegrate
{
    static class Utils
    {
        // Late boundish type name of ActiveX/COM instance
        internal static string TypeName(object comObject)
        {
            // Only COM objects are accepted; null here throws NullReferenceException from GetType.
            if (!comObject.GetType().IsCOMObject) throw new ArgumentException("Not a COM object.", "comObject");
            ITypeInfo ti = null;
            // The cast does the QueryInterface
            IProvideClassInfo pci = comObject as IProvideClassInfo;
            if (pci != null) ti = pci.GetClassInfo();
            else
            {
                // The cast does the QueryInterface
                IDispatch disp = comObject as IDispatch;
                // With no class info, type info index 0 is read through IDispatch, using locale
                // 1033.
                if (disp != null && disp.GetTypeInfoCount() > 0) ti = disp.GetTypeInfo(0, 1033);
            }
            if (ti != null) return Marshal.GetTypeInfoName(ti);
            return null;
        } // TypeName

        // Entry point to decouple all message from tool.
        internal static void Exclamation(string Msg)
        {
            MessageBox.Show(Msg, LanguageMap.MDG_INTERGRATION_FOR_VS, VSMessageBoxButtons.OK, VSMessageBoxIcon.Exclamation);
        }

        internal static VSMessageBoxResult Information(string Msg)
        {
            return MessageBox.Show(Msg, null, VSMessageBoxButtons.OK, VSMessageBoxIcon.Information);
        }

        // Find package element by dotted package path
        internal static object FindObject(Package pkg, string DottedName, string FilePath)
        {
            object obj;

            try
            {
                // A path that the package cannot resolve throws, so this returns null instead.
                obj = pkg.FindObject(DottedName);
            }
            catch (Exception)
            {
                return null;
            }

            object[] argArray = new object[0];
            ObjectType objType;

            try
            {
                // The ObjectType property is read by late binding because FindObject returns a
                // plain object; anything other than an element is returned unchanged.
                objType = (ObjectType)obj.GetType().InvokeMember("ObjectType", BindingFlags.GetProperty, null, obj, argArray);
                if (objType != ObjectType.otElement) return obj;
            }
            catch (Exception)
            {
                return null;
            }

            Element elem;
            Package elemPkg;
            string[] parts;
            string partName;

            try
            {
                // bug fix 508
                // have to be able to find the file
                // will only work if the file is directly under the diagram
                elem = (Element)obj;
                // Element path matches compare the generated file path without regard to case, so
                // differing drive or folder casing still counts as a match.
                if (String.Compare(elem.Genfile, FilePath, true) == 0) return elem;

                elemPkg = VSIntegrate.theEARepository.GetPackageByID(elem.PackageID);
                parts = DottedName.Split(new char[] { '.' });
                partName = parts[parts.GetUpperBound(0)];

                // Falls back to the element's own package, so only elements directly under that
                // package are searched; any failure in this block returns null.
                foreach (Element element in elemPkg.Elements)
                {
                    // A sibling matches on its last dotted name part and its generated file, both
                    // compared without regard to case, as the direct match above.
                    if (String.Compare(element.Name, partName, true) == 0 &&
                        String.Compare(element.Genfile, FilePath, true) == 0)
                        return element;
                }
            }
            catch (Exception) { }
            return null;
        }

    }
}
