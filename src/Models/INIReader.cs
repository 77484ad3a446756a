using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class INIReader
    {
        public string path;

        /// <summary>
        /// Win32 profile APIs; a relative path is looked up in the Windows directory, not the
        /// working directory.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);


        [DllImport("kernel32")]

        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public INIReader(String INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Write data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section Name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        /// <returns></returns>
        public string IniReadValue(string Section, string Key)
        {
            // The buffer holds 255 characters including the terminating null, so longer values
            // come back cut off; a missing section or key gives an empty string.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();

        }
    }
}
