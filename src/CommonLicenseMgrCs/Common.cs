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
                string temp = "";
                foreach (char ch in inputString.Reverse())
                {
                    temp += ch;
                }
                while (temp.Length != 0)
                {
                    string s1 = temp.Substring(0, 2);
                    temp = temp.Substring(2);
                    long ss = Convert.ToInt64(s1, 16);
                    int s3 = Convert.ToInt32(ss);
                    int s5 = s3 ^ 9000;
                    byte[] bts = new byte[] { (byte)s5 };
                    byte[] bst = Encoding.Convert(Encoding.Default, Encoding.Unicode, bts);//Second Encoding Applying                
                    char s6 = Convert.ToChar(bst[0]);
                    sbde.Append(s6);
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
            StringBuilder sb1 = new StringBuilder();
            foreach (char ch in plainString)
            {
                long s1 = Convert.ToInt64(ch);
                s1 = s1 ^ 9000;
                char ch2 = (char)s1;
                int s2 = (int)Convert.ToInt32(ch2);
                string r1 = s2.ToString("X").TrimStart("23".ToCharArray());
                sb1.Append(r1);
            }
            foreach (char ch1 in sb1.ToString().Reverse())
            {
                sbe.Append(ch1);
            }
            byte[] bytesc = Encoding.Unicode.GetBytes(sbe.ToString());
            byte[] bytesc11 = Encoding.Convert(Encoding.Default, Encoding.Unicode, bytesc);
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
                    string executablePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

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

            catch (Exception ex)
            {
            }
        }

        internal static double GetFileSizeInMB(string str_FilePath)
        {
            double val = 0;

            try
            {
                FileInfo file = new FileInfo(str_FilePath);
                var sb = file.Length;
                val = (sb / 1024f) / 1024f;
            }
            catch (Exception ex)
            {

            }

            return val;
        }
    }
}
