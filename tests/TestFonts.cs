using System.IO;

namespace pcmedibill.Tests
{
    /// <summary>
    /// SimpleFontResolver reads the Windows font folder, which off Windows is "Fonts" under the
    /// current directory; DejaVu copies stand there under the file names it asks for.
    /// </summary>
    internal static class TestFonts
    {
        internal static void Install()
        {
            Directory.CreateDirectory("Fonts");
            const string dejavu = "/usr/share/fonts/truetype/dejavu/";
            File.Copy(dejavu + "DejaVuSans.ttf", Path.Combine("Fonts", "arial.ttf"), true);
            File.Copy(dejavu + "DejaVuSans-Bold.ttf", Path.Combine("Fonts", "arialbd.ttf"), true);
            File.Copy(dejavu + "DejaVuSansMono.ttf", Path.Combine("Fonts", "cour.ttf"), true);
        }
    }
}
