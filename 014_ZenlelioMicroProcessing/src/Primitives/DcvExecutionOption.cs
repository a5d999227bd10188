/*
 * What a deconvolution function does with a channel: process it, copy it unchanged to the
 * output, or leave it out of the output.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum DcvExecutionOption
    {
        Execute,
        Copy,
        Skip,
    }
}
