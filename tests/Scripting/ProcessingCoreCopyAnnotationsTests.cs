using System;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Scripting.Core;

namespace Tests.Scripting
{
    /// <summary>
    /// A script copies the annotations of one image into another image of its own.
    /// </summary>
    public class ProcessingCoreCopyAnnotationsTests
    {
        [Fact]
        public void AFailedCopyLeavesTheCallersTargetUndisposed()
        {
            var target = new ImageDocument();

            Assert.ThrowsAny<Exception>(() => new ProcessingCore().CopyAnnotationsScripting(null, target));

            Assert.False(target.IsDisposed);
        }
    }
}
