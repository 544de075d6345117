/*
 * Associates a file extension with a program in the Windows registry under HKEY_CLASSES_ROOT. It
 * links ".format" to a "BrabeVia.format" ProgID, whose shell\open\command runs the given exe with
 * the opened file's path. The method first checks whether both keys already hold exactly that
 * ProgID and command, and returns early if so. Otherwise it deletes both key trees and rebuilds
 * them, adding a type name, Content Type and DefaultIcon only when those arguments are non-null.
 */
using Microsoft.Win32;

namespace BrabeVia.Registry
{
    public static class Registry
    {
        /// <summary>
        /// 向指定注册表地址注册文件类型信息
        /// </summary>
        /// <param name="format">文件后缀类型，不包含'.'</param>
        /// <param name="fileType">类型名称</param>
        /// <param name="contentType">文件的 Content Type</param>
        /// <param name="icoPath">图标路径，有附加参数请自己加</param>
        public static void Registed(string format, string exePath, string fileType=null, string contentType=null,
            string icoPath=null
            )
        {
            string fileFormatKey = "." + format;
            string exeFileType = "BrabeVia." + format;
            // For example, exePath C:\App\a.exe gives "C:\App\a.exe" "%1", and quoting both parts
            // keeps paths with spaces as single arguments.
            string command = "\"" + exePath + "\"" + " " + "\"%1\"";

            RegistryKey rgkeyFileFormatKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileFormatKey);

            if (rgkeyFileFormatKey != null)
            {
                // GetValue("") reads the key's default value, and object.Equals compares a missing
                // value as null without throwing.
                if (object.Equals(rgkeyFileFormatKey.GetValue(""), exeFileType))
                {
                    RegistryKey rgkeyExeFileType = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(exeFileType);
                    if (rgkeyExeFileType != null && rgkeyExeFileType.OpenSubKey("shell") != null &&
                        rgkeyExeFileType.OpenSubKey("shell").OpenSubKey("open") != null &&
                        rgkeyExeFileType.OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command") != null)
                    {
                        //a known program which had been registered successfully
                        RegistryKey rgkeyCommand = rgkeyExeFileType.OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command");
                        // Only an exact string match skips the rewrite, so any change in exePath
                        // leads to full recreation of both keys.
                        if (object.Equals(rgkeyCommand.GetValue(""), command))
                        {
                            //注册表写入正确，不再注册
                            rgkeyCommand.Close();
                            rgkeyExeFileType.Close();
                            rgkeyFileFormatKey.Close();
                            return;
                        }
                    }
                }
                rgkeyFileFormatKey.Close();
            }
            //a unknown content of the known keys, or no these keys,we should delete and recreate the keys
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(fileFormatKey, false);
            rgkeyFileFormatKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(fileFormatKey);
            rgkeyFileFormatKey.SetValue("", exeFileType);
            rgkeyFileFormatKey.Close();

            // Deleting the whole ProgID tree also drops a DefaultIcon or values left by earlier
            // calls that omitted those optional arguments.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(exeFileType, false);
            RegistryKey rgkeyProgId = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(exeFileType);
            
            if(fileType!=null) rgkeyProgId.SetValue("文件类型", fileType);
            if(contentType!=null) rgkeyProgId.SetValue("Content Type", contentType);
            if (icoPath != null)
            {
                RegistryKey rgkeyIcon = rgkeyProgId.CreateSubKey("DefaultIcon");
                rgkeyIcon.SetValue("", icoPath);
                rgkeyIcon.Close();
            }

            // A backslash-separated path creates the intermediate shell and open keys in one call.
            RegistryKey rgkeyOpenCommand = rgkeyProgId.CreateSubKey("shell\\open\\command");
            rgkeyOpenCommand.SetValue("", command);
            rgkeyOpenCommand.Close();
            rgkeyProgId.Close();
        }
    }
}
