/*
 * Writes or removes the CodeBase value under a class key's InprocServer32 subkey in
 * HKEY_CLASSES_ROOT, pointing it at the running assembly's location. Both methods swallow every
 * exception, so a missing key or denied access fails silently.
 */
using System;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace PSConnector
{
    class AssemblyRegistry
    {
        public static void RegisterClass(string key)
        {
            try
            {
                StringBuilder keyName = new StringBuilder(key);
                // Stripping the hive prefix makes a full HKEY_CLASSES_ROOT\ path and a path
                // relative to ClassesRoot open the same subkey.
                keyName.Replace(@"HKEY_CLASSES_ROOT\", "");
                RegistryKey rk = Registry.ClassesRoot.OpenSubKey(keyName.ToString(), true);
                RegistryKey skey = rk.OpenSubKey("InprocServer32", true);
                Assembly oAsmbl = Assembly.GetExecutingAssembly();
                string assemblyFile = oAsmbl.CodeBase;
                skey.SetValue("CodeBase", assemblyFile);
                skey.Close();
                rk.Close();
            }
            catch { }
        }

        public static void UnregisterClass(string key)
        {
            try
            {
                StringBuilder keyName = new StringBuilder(key);
                keyName.Replace(@"HKEY_CLASSES_ROOT\", "");
                RegistryKey rk = Registry.ClassesRoot.OpenSubKey(keyName.ToString(), true);
                RegistryKey skey = rk.OpenSubKey("InprocServer32", true);
                // Passing false makes an absent CodeBase value no error.
                skey.DeleteValue("CodeBase", false);
                skey.Close();
                rk.Close();
            }
            catch { }
        }
    }
}
