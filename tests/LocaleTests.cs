/*
 * Tests Chain.LoadParsingLocale, which fills LocaleData.LocaleData.Table from Locale/Parsing.txt
 * beside the test binaries. Run swaps Console output for a StringWriter and input for an empty
 * reader, so printed text can be checked and any console read gets end of input. It then restores
 * both in finally.
 */
using System;
using System.IO;
using Xunit;
using Chain = StmParser_implementation______.StmParser_implementation______;

namespace Program.Tests
{
    public class LocaleTests
    {
        static string Run()
        {
            var output = new StringWriter();
            var (oldOut, oldIn) = (Console.Out, Console.In);
            Console.SetOut(output);
            Console.SetIn(new StringReader(""));
            try
            {
                Chain.LoadParsingLocale();
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        [Fact]
        public void LoadParsingLocale_LoadsTheShippedFileQuietly()
        {
            Assert.Equal("", Run());
            // The table maps an exception type name to its message text.
            Assert.Equal("A variable checked as a number was given a string", LocaleData.LocaleData.Table["ValueCannotBeStr"]);
            Assert.True(LocaleData.LocaleData.Table.ContainsKey("ConflictingExprTypesException"));
        }

        [Fact]
        public void LoadParsingLocale_PrintsTheErrorWhenTheFileIsAbsent()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Locale", "Parsing.txt");
            // The file is renamed away and moved back in finally, so it returns even if the
            // assertion fails.
            File.Move(path, path + ".away");
            try
            {
                // With the file gone, the printed output names FileNotFoundException.
                Assert.Contains("FileNotFoundException", Run());
            }
            finally
            {
                File.Move(path + ".away", path);
            }
        }
    }
}
