/*
 * Binds menu and toolbar command paths to their handlers. Each method marked with CommandHandler
 * receives the routed event, casts its arguments to TransientExecutedRoutedArgs and forwards them
 * to the OnExecuteCommand_ method for that ID. Standalone IDs under Top/Acquisition reuse the
 * handler of the matching Top/Experiment command and are registered for both the Acquisition and
 * MultipleLayers categories. The nested Annotate and Processing command sets forward through
 * OwnerCommandSource, and WorkspaceCommandSet gives the workspace entries empty handlers, so those
 * IDs do nothing there.
 */
namespace Zenlelio.Micro.Acquisition
{
    using System.ComponentModel.Design;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Resources;
    using System.Windows.Controls;
    using System.Windows;
    using Microsoft.Win32;
    using System.Windows.Input;

    public partial class Commands_Designer : CommandSource
    {
        /// <summary>
        /// Passes the service container straight to CommandSource; no command state is set up here.
        /// </summary>
        protected Commands_Designer(IServiceContainer serviceContainer) : base(serviceContainer)
        {
        }

        /// <summary>
        /// Every forwarding handler casts its event arguments to TransientExecutedRoutedArgs;
        /// arguments of any other type make the cast throw InvalidCastException before the command
        /// runs.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_ADD_ARRAY_POINT_RESCAN", "MultipleLayers")]
        private void OnExecuteCommandHandler_25228_Top_Experiment_ID_ADD_ARRAY_POINT_RESCAN_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_ADD_ARRAY_POINT_RESCAN(o, (TransientExecutedRoutedArgs)e);
        }

        [CommandHandler("Top/Experiment/ID_DELETE_ARRAY_POINT_RESCAN", "MultipleLayers")]
        private void OnExecuteCommandHandler_25246_Top_Experiment_ID_DELETE_ARRAY_POINT_RESCAN_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_DELETE_ARRAY_POINT_RESCAN(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// Experiment menu entry for finding the next tile region; the standalone entry below ends
        /// in the same OnExecuteCommand_ID_FIND_NEXT_TILE_REGION.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_FIND_NEXT_TILE_REGION", "MultipleLayers")]
        private void OnExecuteCommandHandler_25255_Top_Experiment_ID_FIND_NEXT_TILE_REGION_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_FIND_NEXT_TILE_REGION(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// One method serves two categories through two attributes. The STANDALONE ID has no
        /// handler of its own and runs the experiment version.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_FIND_NEXT_TILE_REGION_STANDALONE", "Acquisition")]
        [CommandHandler("Top/Acquisition/ID_FIND_NEXT_TILE_REGION_STANDALONE", "MultipleLayers")]
        private void OnExecuteCommandHandler_25757_Top_Acquisition_ID_FIND_NEXT_TILE_REGION_STANDALONE_Acquisition_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_FIND_NEXT_TILE_REGION(o, (TransientExecutedRoutedArgs)e);
        }

        [CommandHandler("Top/Experiment/ID_OPEN_HEIGHT_MAP", "MultipleLayers")]
        private void OnExecuteCommandHandler_25290_Top_Experiment_ID_OPEN_HEIGHT_MAP_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_OPEN_HEIGHT_MAP(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// Same pattern as the standalone find command: registered for both categories and sharing
        /// OnExecuteCommand_ID_OPEN_HEIGHT_MAP.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_OPEN_HEIGHT_MAP_STANDALONE", "Acquisition")]
        [CommandHandler("Top/Acquisition/ID_OPEN_HEIGHT_MAP_STANDALONE", "MultipleLayers")]
        private void OnExecuteCommandHandler_25761_Top_Acquisition_ID_OPEN_HEIGHT_MAP_STANDALONE_Acquisition_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_OPEN_HEIGHT_MAP(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// Forwards only the sender and the cast arguments; no position data is passed along here.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_CENTER_POSITION", "MultipleLayers")]
        private void OnExecuteCommandHandler_25308_Top_Experiment_ID_CENTER_POSITION_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_CENTER_POSITION(o, (TransientExecutedRoutedArgs)e);
        }

        [CommandHandler("Top/Experiment/ID_ADD_SUPPORT_POINT", "MultipleLayers")]
        private void OnExecuteCommandHandler_25316_Top_Experiment_ID_ADD_SUPPORT_POINT_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_ADD_SUPPORT_POINT(o, (TransientExecutedRoutedArgs)e);
        }

        [CommandHandler("Top/Experiment/ID_DELETE_SUPPORT_POINTS", "MultipleLayers")]
        private void OnExecuteCommandHandler_25330_Top_Experiment_ID_DELETE_SUPPORT_POINTS_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_DELETE_SUPPORT_POINTS(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// Verification has two IDs: this one and ID_EXECUTE_SUPPORT_POINT_VERIFICATION below each
        /// forward to their own method.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_VERIFY_SUPPORT_POINTS", "MultipleLayers")]
        private void OnExecuteCommandHandler_25367_Top_Experiment_ID_VERIFY_SUPPORT_POINTS_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_VERIFY_SUPPORT_POINTS(o, (TransientExecutedRoutedArgs)e);
        }

        [CommandHandler("Top/Experiment/ID_EXECUTE_SUPPORT_POINT_VERIFICATION", "MultipleLayers")]
        private void OnExecuteCommandHandler_25423_Top_Experiment_ID_EXECUTE_SUPPORT_POINT_VERIFICATION_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_EXECUTE_SUPPORT_POINT_VERIFICATION(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// Free selection for positions and for position arrays are separate IDs with separate
        /// handlers, each registered for both categories.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION", "Acquisition")]
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION", "MultipleLayers")]
        private void OnExecuteCommandHandler_25769_Top_Acquisition_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_Acquisition_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION(o, (TransientExecutedRoutedArgs)e);
        }

        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY", "Acquisition")]
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY", "MultipleLayers")]
        private void OnExecuteCommandHandler_25781_Top_Acquisition_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY_Acquisition_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY(o, (TransientExecutedRoutedArgs)e);
        }

        /// <summary>
        /// Forwards like the others, with the sender unchanged and the arguments cast to
        /// TransientExecutedRoutedArgs.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_EXECUTE_BROWSE_MARS_EXPORT", "MultipleLayers")]
        private void OnExecuteCommandHandler_26095_Top_Experiment_ID_EXECUTE_BROWSE_MARS_EXPORT_MultipleLayers(object o, ExecutedRoutedEventArgs e)
        {
            this.OnExecuteCommand_ID_EXECUTE_BROWSE_MARS_EXPORT(o, (TransientExecutedRoutedArgs)e);
        }

        public partial class AnnotateCommandSet
        {
            /// <summary>
            /// Has no CommandHandler attribute in this declaration. When called it forwards to the
            /// owner, which must be a Commands instance, or the cast throws.
            /// </summary>
            private void OnExecuteCommandHandler_25212_Top_Annotate_ID_SYNCHRONIZE_TILE_START_POSITIONS_MultipleLayers(object o, ExecutedRoutedEventArgs e)
            {
                ((Commands)this.OwnerCommandSource).OnExecuteCommand_ID_SYNCHRONIZE_TILE_START_POSITIONS(o, (TransientExecutedRoutedArgs)e);
            }
        }

        public partial class ProcessingCommandSet
        {
            /// <summary>
            /// Forwards to the owning Commands instance; an OwnerCommandSource of any other type
            /// makes the cast throw.
            /// </summary>
            private void OnExecuteCommandHandler_26106_Top_Processing_Manual_ID_STITCH_TILES_MANUALLY_MultipleLayers(object o, ExecutedRoutedEventArgs e)
            {
                ((Commands)this.OwnerCommandSource).OnExecuteCommand_ID_STITCH_TILES_MANUALLY(o, (TransientExecutedRoutedArgs)e);
            }
        }

        /// <summary>
        /// This CommandSet contains all command entries of the workspaces.
        /// </summary>
        public partial class WorkspaceCommandSet
        {
            /// <summary>
            /// The workspace entries have empty bodies, so running these IDs through the workspace
            /// set changes nothing.
            /// </summary>
            private void OnExecuteCommand_ID_ADD_ARRAY_POINT_RESCAN(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_DELETE_ARRAY_POINT_RESCAN(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_FIND_NEXT_TILE_REGION(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_OPEN_HEIGHT_MAP(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_CENTER_POSITION(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_ADD_SUPPORT_POINT(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_DELETE_SUPPORT_POINTS(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_VERIFY_SUPPORT_POINTS(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_EXECUTE_SUPPORT_POINT_VERIFICATION(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION(object o, TransientExecutedRoutedArgs e)
            {

            }

            private void OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY(object o, TransientExecutedRoutedArgs e)
            {

            }

            /// <summary>
            /// Unlike its neighbours, this handler takes ExecutedRoutedEventArgs directly, so no
            /// cast to TransientExecutedRoutedArgs is involved.
            /// </summary>
            private void OnExecuteCommand_ID_EXECUTE_BROWSE_MARS_EXPORT(object o, ExecutedRoutedEventArgs e)
            {

            }
        }
    }
}
