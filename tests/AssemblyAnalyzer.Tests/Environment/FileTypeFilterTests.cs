/*
 * Writes a temporary file whose first line is a header and checks that DetermineFileType returns
 * the type of the first filter in array order that recognises the header, or null when no filter
 * does.
 */
using System.IO;
using Melravik;
using Melravik.Environment;
using Xunit;

namespace AssemblyAnalyzer.Tests.Environment
{
    public class FileTypeFilterTests
    {
        [Fact]
        public void TheFirstFilterThatKnowsTheHeaderLineDecides()
        {
            var listType = new FileType(UiString.FromString("List"), new[] { "*.list" });
            var otherType = new FileType(UiString.FromString("Other"), new[] { "*.other" });
            var fileName = Path.GetTempFileName();
            try
            {
                File.WriteAllText(fileName, "#assembly-list\r\nMelravik.dll\r\n");
                // The first filter wants "#other" and does not match. The second matches and wins
                // even though the third also matches, because order decides.
                var filters = new FileTypeFilter[]
                {
                    new FileTypeHeaderLineFilter(otherType, "#other"),
                    new FileTypeHeaderLineFilter(listType, "#assembly-list"),
                    new FileTypeHeaderLineFilter(otherType, "#assembly-list"),
                };

                Assert.Same(listType, FileTypeFilter.DetermineFileType(fileName, filters));
                // With only the non-matching filter, the result is null.
                Assert.Null(FileTypeFilter.DetermineFileType(fileName, new[] { filters[0] }));
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(fileName);
            }
        }
    }
}
