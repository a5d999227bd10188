/*
 * Declares DocumentInformation, a public class without fields, properties or methods.
 */
using System.Windows;

namespace Zenlelio.Micro
{
    public class DocumentInformation
    {
    }
}
