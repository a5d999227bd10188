/*
 * Routes command paths of the experiment menu, the tiles toolbar, and the annotate and processing
 * menus to OnExecuteCommand_ methods by ID. Each CommandHandler method takes plain RoutedEventArgs
 * and narrows them to TransientExecutedRoutedArgs before forwarding, so every route that raises
 * these commands must supply that type. STANDALONE variants end in the same method as their
 * experiment counterparts, and several IDs are registered for both the Acquisition and
 * MultipleLayers categories. The annotate and processing sets reach the outer Commands instance
 * through OwnerCommandSource, while WorkspaceCommandSet holds empty handlers for the workspace
 * entries.
 */
using System;
using System.ComponentModel.Design;
using Zenlelio.Micro.Application;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Resources;
using System.Windows;
using Zenlelio.Micro.Controls;


namespace Zenlelio.Micro.Acquisition
{
	public partial class Commands_Designer : CommandSource
	{
        /// <summary>
        /// Hands the service container to CommandSource unchanged; nothing else is initialized.
        /// </summary>
        protected Commands_Designer(IServiceContainer serviceContainer) : base(serviceContainer)
        {
        }

        #region Command Bar Menu (Experiment) commands
        #region Add Array Point for Rescan - cmd_id: ID_ADD_ARRAY_POINT_RESCAN
        /// <summary>
        /// The parameter is declared as the general RoutedEventArgs, so the downcast is checked
        /// only at run time: arguments that are not TransientExecutedRoutedArgs throw
        /// InvalidCastException here, and the command never runs.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_ADD_ARRAY_POINT_RESCAN", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25228_Top_Experiment_ID_ADD_ARRAY_POINT_RESCAN_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_ADD_ARRAY_POINT_RESCAN(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Delete Array Point for Rescan - cmd_id: ID_DELETE_ARRAY_POINT_RESCAN
        /// <summary>
        /// Same forwarding rule as the add command: the sender is passed unchanged, the arguments
        /// are cast, and no command state is checked before forwarding.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_DELETE_ARRAY_POINT_RESCAN", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25246_Top_Experiment_ID_DELETE_ARRAY_POINT_RESCAN_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_DELETE_ARRAY_POINT_RESCAN(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Find Next Tile Region - cmd_id: ID_FIND_NEXT_TILE_REGION
        /// <summary>
        /// Experiment menu entry for the next tile region; the standalone entry below shares its
        /// target method.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_FIND_NEXT_TILE_REGION", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25255_Top_Experiment_ID_FIND_NEXT_TILE_REGION_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_FIND_NEXT_TILE_REGION(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Find Next Tile Region (Standalone) - cmd_id: ID_FIND_NEXT_TILE_REGION_STANDALONE
        /// <summary>
        /// Two categories are served by one method. After forwarding, the STANDALONE ID is no
        /// longer told apart, since it calls the experiment handler.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_FIND_NEXT_TILE_REGION_STANDALONE", "Acquisition")]    // already exists in this command category
        [CommandHandler("Top/Acquisition/ID_FIND_NEXT_TILE_REGION_STANDALONE", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25757_Top_Acquisition_ID_FIND_NEXT_TILE_REGION_STANDALONE_Acquisition_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_FIND_NEXT_TILE_REGION(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Height Map... - cmd_id: ID_OPEN_HEIGHT_MAP
        /// <summary>
        /// Height map from the experiment menu; the standalone variant below is a second route into
        /// the same method.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_OPEN_HEIGHT_MAP", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25290_Top_Experiment_ID_OPEN_HEIGHT_MAP_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_OPEN_HEIGHT_MAP(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Height Map (Standalone)... - cmd_id: ID_OPEN_HEIGHT_MAP_STANDALONE
        /// <summary>
        /// Two categories, one method, and again the experiment handler: both height map IDs behave
        /// the same once forwarded.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_OPEN_HEIGHT_MAP_STANDALONE", "Acquisition")]    // already exists in this command category
        [CommandHandler("Top/Acquisition/ID_OPEN_HEIGHT_MAP_STANDALONE", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25761_Top_Acquisition_ID_OPEN_HEIGHT_MAP_STANDALONE_Acquisition_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_OPEN_HEIGHT_MAP(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Center Position - cmd_id: ID_CENTER_POSITION
        /// <summary>
        /// Forwards only the routed arguments; nothing about the position to center on is passed
        /// from here.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_CENTER_POSITION", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25308_Top_Experiment_ID_CENTER_POSITION_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_CENTER_POSITION(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Add Support Point - cmd_id: ID_ADD_SUPPORT_POINT
        /// <summary>
        /// Adding a support point is forwarded as it is; this layer passes no coordinates to the
        /// handler.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_ADD_SUPPORT_POINT", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25316_Top_Experiment_ID_ADD_SUPPORT_POINT_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_ADD_SUPPORT_POINT(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Delete Support Points - cmd_id: ID_DELETE_SUPPORT_POINTS
        /// <summary>
        /// Forwards the deletion request; which support points are deleted is not decided here.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_DELETE_SUPPORT_POINTS", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25330_Top_Experiment_ID_DELETE_SUPPORT_POINTS_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_DELETE_SUPPORT_POINTS(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Verify Support Points... - cmd_id: ID_VERIFY_SUPPORT_POINTS
        /// <summary>
        /// Forwards the verify command; running the verification is a separate ID with its own
        /// handler below.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_VERIFY_SUPPORT_POINTS", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25367_Top_Experiment_ID_VERIFY_SUPPORT_POINTS_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_VERIFY_SUPPORT_POINTS(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Execute Support Point Verification... - cmd_id: ID_EXECUTE_SUPPORT_POINT_VERIFICATION
        /// <summary>
        /// Second verification ID; it forwards to its own method, not to the verify handler above.
        /// </summary>
        [CommandHandler("Top/Experiment/ID_EXECUTE_SUPPORT_POINT_VERIFICATION", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25423_Top_Experiment_ID_EXECUTE_SUPPORT_POINT_VERIFICATION_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_EXECUTE_SUPPORT_POINT_VERIFICATION(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion
        #endregion

        #region Toolbar Tiles
        #region Free Selection (Single Tile Region) - cmd_id: ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION
        /// <summary>
        /// Free selection for a single tile region, registered for both categories like the
        /// standalone commands.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION", "Acquisition")]    // already exists in this command category
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25769_Top_Acquisition_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_Acquisition_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        #region Free Selection (Single Tile Region Array) - cmd_id: ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY
        /// <summary>
        /// Array counterpart of the free selection command, with the same two registrations and its
        /// own handler.
        /// </summary>
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY", "Acquisition")]    // already exists in this command category
        [CommandHandler("Top/Acquisition/ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_25781_Top_Acquisition_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY_Acquisition_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion
        #endregion

        #region Annotate Menu
        public partial class AnnotateCommandSet : CommandSet
        {
            #region Synchronize Tile Start Position - cmd_id: ID_SYNCHRONIZE_TILE_START_POSITIONS
            /// <summary>
            /// Has no CommandHandler attribute of its own. It forwards to the owning Commands
            /// instance, and an OwnerCommandSource of any other type makes the cast throw
            /// InvalidCastException.
            /// </summary>
            private void OnExecuteCommandHandler_25212_Top_Annotate_ID_SYNCHRONIZE_TILE_START_POSITIONS_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
            {
                ((Commands)OwnerCommandSource).OnExecuteCommand_ID_SYNCHRONIZE_TILE_START_POSITIONS(
                    o,
                    (TransientExecutedRoutedArgs)e
                    );
            }
            #endregion

        }
        #endregion

        #region Processing Menu
        public partial class ProcessingCommandSet : CommandSet
        {
            #region Stitch tiles manually - cmd_id: ID_STITCH_TILES_MANUALLY
            /// <summary>
            /// Unlike the annotate handler, this one carries an attribute, under the Manual
            /// sub-path of the processing menu. It forwards the same way, through
            /// OwnerCommandSource cast to Commands.
            /// </summary>
            [CommandHandler("Top/Processing/Manual/ID_STITCH_TILES_MANUALLY", "MultipleLayers")]    // already exists in this command category
            private void OnExecuteCommandHandler_26106_Top_Processing_Manual_ID_STITCH_TILES_MANUALLY_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
            {
                ((Commands)OwnerCommandSource).OnExecuteCommand_ID_STITCH_TILES_MANUALLY(
                    o,
                    (TransientExecutedRoutedArgs)e
                    );
            }
            #endregion
        }
        #endregion

        #region Browse MARS Export - cmd_id: ID_EXECUTE_BROWSE_MARS_EXPORT
        [CommandHandler("Top/Experiment/ID_EXECUTE_BROWSE_MARS_EXPORT", "MultipleLayers")]    // already exists in this command category
        private void OnExecuteCommandHandler_26095_Top_Experiment_ID_EXECUTE_BROWSE_MARS_EXPORT_MultipleLayers(object o, System.Windows.RoutedEventArgs e)
        {
            // Forwards the browse export command with the sender and cast arguments, like the
            // experiment menu entries above.
            OnExecuteCommand_ID_EXECUTE_BROWSE_MARS_EXPORT(
                o,
                (TransientExecutedRoutedArgs)e
                );
        }
        #endregion

        // Defines the commands of the workspaces.
        /// <summary>
        /// This CommandSet contains all command entries of the workspaces.
        /// </summary>
        public partial class WorkspaceCommandSet : CommandSet
        {
            #region Add Array Point for Rescan - cmd_id: ID_ADD_ARRAY_POINT_RESCAN
            /// <summary>
            /// The workspace handlers are empty, so executing these IDs through the workspace set
            /// returns at once and changes nothing.
            /// </summary>
            private void OnExecuteCommand_ID_ADD_ARRAY_POINT_RESCAN( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Add Array Point for Rescan

            #region Delete Array Point for Rescan - cmd_id: ID_DELETE_ARRAY_POINT_RESCAN
            private void OnExecuteCommand_ID_DELETE_ARRAY_POINT_RESCAN( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Delete Array Point for Rescan

            #region Find Next Tile Region - cmd_id: ID_FIND_NEXT_TILE_REGION
            private void OnExecuteCommand_ID_FIND_NEXT_TILE_REGION( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Find Next Tile Region

            #region Height Map... - cmd_id: ID_OPEN_HEIGHT_MAP
            private void OnExecuteCommand_ID_OPEN_HEIGHT_MAP( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Height Map...

            #region Center Position - cmd_id: ID_CENTER_POSITION
            private void OnExecuteCommand_ID_CENTER_POSITION( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Center Position

            #region Add Support Point - cmd_id: ID_ADD_SUPPORT_POINT
            private void OnExecuteCommand_ID_ADD_SUPPORT_POINT( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Add Support Point

            #region Delete Support Points - cmd_id: ID_DELETE_SUPPORT_POINTS
            private void OnExecuteCommand_ID_DELETE_SUPPORT_POINTS( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Delete Support Points

            #region Verify Support Points... - cmd_id: ID_VERIFY_SUPPORT_POINTS
            private void OnExecuteCommand_ID_VERIFY_SUPPORT_POINTS( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Verify Support Points...

            #region Execute Support Point Verification... - cmd_id: ID_EXECUTE_SUPPORT_POINT_VERIFICATION
            private void OnExecuteCommand_ID_EXECUTE_SUPPORT_POINT_VERIFICATION( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Execute Support Point Verification...

            #region Free Selection (Single Tile Region) - cmd_id: ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION
            private void OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Free Selection (Single Tile Region)

            #region Free Selection (Single Tile Region Array) - cmd_id: ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY
            private void OnExecuteCommand_ID_SHOW_OR_CREATE_FREE_SELECTION_SINGLE_TILE_REGION_ARRAY( object o, TransientExecutedRoutedArgs e )
            {

            }
            #endregion //Free Selection (Single Tile Region Array)

            #region Browse MARS Export - cmd_id: ID_EXECUTE_BROWSE_MARS_EXPORT
            /// <summary>
            /// The only workspace handler typed with RoutedEventArgs rather than
            /// TransientExecutedRoutedArgs; like the rest, it is empty.
            /// </summary>
            private void OnExecuteCommand_ID_EXECUTE_BROWSE_MARS_EXPORT( object o, System.Windows.RoutedEventArgs e )
            {

            }
            #endregion //Browse MARS Export
        }
        //  End Defines the commands of the workspaces.
	}
}
