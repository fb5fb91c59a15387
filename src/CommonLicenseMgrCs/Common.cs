using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;

namespace CommonLicenseMgrCs
{
    /// <summary>
    /// This is class contain common methods used in LicenseManager class.
    /// </summary>
    internal static class Common
    {
        internal static string DecryptString(string inputString)
        {
            StringBuilder sbde = new StringBuilder();
            try
            {
                string reversed = "";
                foreach (char ch in inputString.Reverse())
                {
                    reversed += ch;
                }
                while (reversed.Length != 0)
                {
                    string hexPair = reversed.Substring(0, 2);
                    reversed = reversed.Substring(2);
                    int code = Convert.ToInt32(hexPair, 16) ^ 9000;
                    byte[] bytes = new byte[] { (byte)code };
                    byte[] unicodeBytes = Encoding.Convert(Encoding.Default, Encoding.Unicode, bytes);//Second Encoding Applying                
                    sbde.Append(Convert.ToChar(unicodeBytes[0]));
                }
            }
            catch
            {

            }
            return sbde.ToString();
        }

        internal static string EncryptString(string plainString)
        {
            StringBuilder sbe = new StringBuilder();
            StringBuilder sbHex = new StringBuilder();
            foreach (char ch in plainString)
            {
                long code = Convert.ToInt64(ch);
                code = code ^ 9000;
                char xoredChar = (char)code;
                int xored = Convert.ToInt32(xoredChar);
                string hex = xored.ToString("X").TrimStart("23".ToCharArray());
                sbHex.Append(hex);
            }
            foreach (char ch1 in sbHex.ToString().Reverse())
            {
                sbe.Append(ch1);
            }
            return sbe.ToString();
        }

        /// <summary>
        /// read execution location.
        /// </summary>
        internal static string ExecutionPath
        {
            get
            {
                string str_ExecutionPath = Environment.CurrentDirectory;
                try
                {
                    str_ExecutionPath = Assembly.GetExecutingAssembly().Location;
                    str_ExecutionPath = str_ExecutionPath.Substring(0, str_ExecutionPath.LastIndexOf(Path.DirectorySeparatorChar));
                    if (str_ExecutionPath.EndsWith("FSA", StringComparison.OrdinalIgnoreCase) ||
                        str_ExecutionPath.EndsWith("LUPER", StringComparison.OrdinalIgnoreCase) ||
                        str_ExecutionPath.EndsWith("LADC", StringComparison.OrdinalIgnoreCase))
                    {
                        str_ExecutionPath = str_ExecutionPath.Substring(0, str_ExecutionPath.LastIndexOf(Path.DirectorySeparatorChar));
                    }
                }
                catch (Exception)
                { }

                return str_ExecutionPath;
            }
        }

        internal static void WriteLicErrorLog(string Errors)
        {
            try
            {
                string str_file_path = ExecutionPath + "\\License Error";
                if (!Directory.Exists(str_file_path))
                {
                    Directory.CreateDirectory(str_file_path);
                }
                File.AppendAllText(str_file_path + "\\ErrorLogs.txt", DateTime.Now.ToString() + "    " + Errors + Environment.NewLine);
                // write executable location in log file if error occured coulden't read lic directory
                if (Errors.Contains("License ID :"))
                {
                    string executablePath = Assembly.GetExecutingAssembly().Location;

                    File.AppendAllText(str_file_path + "\\ErrorLogs.txt", DateTime.Now.ToString() + "    Executing Loction : " + executablePath + Environment.NewLine);

                }
                var files = Directory.EnumerateFiles(str_file_path, "*.txt");
             
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        if (GetFileSizeInMB(file) > 1)
                        {
                            File.Delete(file);
                        }
                    }
                }

            }

            catch (Exception)
            {
            }
        }

        internal static double GetFileSizeInMB(string str_FilePath)
        {
            double val = 0;

            try
            {
                FileInfo file = new FileInfo(str_FilePath);
                val = (file.Length / 1024f) / 1024f;
            }
            catch (Exception)
            {

            }

            return val;
        }
    }
}
