using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;

namespace Tests.Core005
{
    /// <summary>
    /// The text of a flags value names the members that are fully set, joined by the separator.
    /// </summary>
    public class EnumExtensionsTests
    {
        [Fact]
        public void PartlySetCombinedMemberIsNotListed()
        {
            Assert.Equal(FileTypeUsage.Load.ToLocalizedString(), FileTypeUsage.Load.BitfieldToLocalizedString<FileTypeUsage>(", "));
        }

        [Fact]
        public void SingleCharacterSeparatorIsNotLeftAtTheEnd()
        {
            var value = FileTypeUsage.FileMask | FileTypeUsage.OpenImage;
            Assert.Equal(FileTypeUsage.FileMask.ToLocalizedString() + "|" + FileTypeUsage.OpenImage.ToLocalizedString(),
                value.BitfieldToLocalizedString<FileTypeUsage>("|"));
        }
    }
}
