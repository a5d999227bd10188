/*
 * Attribute holding one extensions string passed to its constructor; it stores the string as given
 * and does not parse it.
 */
using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Zenlelio.Micro.App
{
    public class ZisDocumentAttribute : Attribute
    {
        public readonly string Extensions;

        public ZisDocumentAttribute(string extensions)
        {
            this.Extensions = extensions;
        }
    }
}
