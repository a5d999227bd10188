/*
 * Writes two templates to a temporary XML file, loads it through a TemplateProvider, and renders
 * both with the same Id value. "Move" uses the default bracket delimiters with spaces inside the
 * brackets. "Step" declares curly braces on its Content element. The file is deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zenlelio.Micro.Hardware;

namespace Tests.Service
{
    /// <summary>
    /// The low-level protocol executers render their task lists from template files through
    /// TemplateProvider.
    /// </summary>
    public class ProtocolTemplateTests
    {
        [Fact]
        public void ATemplateRendersWithItsOwnDelimitersAndSpacedExpressions()
        {
            // A fixed name in the temp directory; WriteAllText overwrites whatever an earlier run
            // left there.
            string file = Path.Combine(Path.GetTempPath(), "ProtocolTemplateTemplates.xml");
            File.WriteAllText(file,
                "<Templates>" +
                "<Template Name=\"Move\"><Arguments><RequiredArgument Name=\"Id\" /></Arguments>" +
                "<Content>Move [ Id ]</Content></Template>" +
                "<Template Name=\"Step\"><Arguments><RequiredArgument Name=\"Id\" /></Arguments>" +
                "<Content BeginExpressionDelimiter=\"{\" EndExpressionDelimiter=\"}\">Step {Id}</Content></Template>" +
                "</Templates>");
            try
            {
                var provider = new TemplateProvider(file);
                // Initialize loads the file and is called before any GetTemplate.
                Assert.True(provider.Initialize());
                // Name/value pairs matched by name against each template's RequiredArgument.
                var values = new List<Tuple<string, string>> { Tuple.Create("Id", "MTBFocus") };

                string move;
                Assert.True(provider.GetTemplate("Move", values, out move));
                // The spaces inside "[ Id ]" do not reach the output: only the value replaces the
                // expression.
                Assert.Equal("Move MTBFocus", move);

                string step;
                Assert.True(provider.GetTemplate("Step", values, out step));
                Assert.Equal("Step MTBFocus", step);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
