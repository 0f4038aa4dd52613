/*
 * Checks how SimpleFontResolver maps a family and its bold and italic flags to a font file name.
 * It then checks that GetFont returns that file's bytes, or the bytes of cour.ttf when the file is
 * absent.
 */
using System.IO;
using Xunit;

namespace pcmedibill.Tests
{
    public class FontTests : AppStart
    {
        /// <summary>The PDF builders' fonts: family and style to a Windows font file, and its fallback.</summary>
        [Fact]
        public void SimpleFontResolver_MapsFamiliesToFiles()
        {
            var resolver = new SimpleFontResolver();
            string Face(string family, bool bold, bool italic) => resolver.ResolveTypeface(family, bold, italic).FaceName;

            Assert.Equal("arial.ttf", Face("Arial", false, false));
            Assert.Equal("arialbd.ttf", Face("Arial", true, false));
            // Microsoft Sans Serif maps into the Arial files.
            Assert.Equal("ariali.ttf", Face("Microsoft Sans Serif", false, true));
            Assert.Equal("arialbi.ttf", Face("Arial", true, true));
            Assert.Equal("cour.ttf", Face("Courier New", false, false));
            Assert.Equal("courbd.ttf", Face("Courier New", true, false));
            Assert.Equal("couri.ttf", Face("Courier", false, true));
            Assert.Equal("courbi.ttf", Face("Courier New", true, true));
            // An unknown family falls back to plain cour.ttf, and its style flags are dropped.
            Assert.Equal("cour.ttf", Face("Times New Roman", true, true));

            TestFonts.Install();
            Assert.Equal(File.ReadAllBytes(Path.Combine("Fonts", "arial.ttf")), resolver.GetFont("arial.ttf"));
            // TestFonts installs no courbd.ttf, so this read gives the bytes of cour.ttf.
            Assert.Equal(File.ReadAllBytes(Path.Combine("Fonts", "cour.ttf")), resolver.GetFont("courbd.ttf"));
        }
    }
}
