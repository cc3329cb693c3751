// Stand-in for the icon library CreateAutoRun uses: writes a program's icon to an .ico file.
using System.Drawing;
using System.IO;

namespace IconLib
{
    public static class IconExtractor
    {
        public static void ExtractIconsToIcoFile(string exePath, string icoPath)
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(exePath))
            using (Stream stream = File.Create(icoPath))
            {
                icon.Save(stream);
            }
        }
    }
}
