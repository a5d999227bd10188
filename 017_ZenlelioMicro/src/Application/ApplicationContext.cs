/*
 * Supplies empty bodies for the transaction-designer hooks of ApplicationContext. Calls to
 * InitializeTransactionDesigner and DisposeTransactionDesigner return at once; since both take no
 * arguments and return nothing, no state passes either way.
 */
using Zenlelio.Micro.GUI;

using System.Windows;
using Zenlelio.Micro.Controls;
using CyriTix.ViewModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.ScriptEditor.GUI;
using Zenlelio.Micro.Graphics;
using System.Windows.Interop;
using Zenlelio.Micro.Docking;
using Zenlelio.Micro.GUI.Docking;
using Zenlelio.Micro.Acquisition.GUI;
using Zenlelio.Micro.ScriptEditor;
using Zenlelio.Micro.Windows.Forms;
using Zenlelio.Micro.Scripting;
using CyriTix;
using CyriTix.Intern;
using Zenlelio.Micro.Documents.Intern;
using Zenlelio.Micro.Configuration;
using Zenlelio.Micro.Commanding;
using Zenlelio.Micro.Docking.UF;
using Zenlelio.Micro.Acquisition.Composites.Wpf.Views;
using Zenlelio.Micro.ScriptEditor.GUI.Views;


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
