/*
 * Supplies empty bodies for the transaction-designer hooks of ApplicationContext. Calls to
 * InitializeTransactionDesigner and DisposeTransactionDesigner return at once; since both take no
 * arguments and return nothing, no state passes either way.
 */
using Zenlelio.Micro.GUI;

using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Graphics;
using System.Windows.Interop;
using Zenlelio.Micro.Scripting;
using CyriTix;


namespace Zenlelio.Micro.Application
{
    public partial class ApplicationContext
    {
        partial void DisposeTransactionDesigner()
        {
        }

        partial void InitializeTransactionDesigner()
        {
        }
    }
}
