/*
 * Declares MyAxHost, a public class with no members or behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    public class MyAxHost
    {
    }
}
