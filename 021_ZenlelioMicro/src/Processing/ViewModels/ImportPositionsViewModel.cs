/*
 * Keeps an ordered list of stage positions that the user edits through routed commands: add,
 * remove the selected one, clear all, and move the selected one up or down. Each command is
 * registered in a CommandSink with a can-execute predicate, and the ICommandSink members forward
 * every request to that sink. Every edit that changes the order or the count renumbers the
 * positions from 1. The list is never left empty: the constructor, removing the last item and
 * clearing all each add a fresh position and select it. The add command is disabled once there are
 * 20 positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using Zenlelio.Micro.Reflection;

    using Zenlelio.Micro.Processing.Import;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Processing.Controls;

    /// <summary>
    /// View model for the position parameters
    /// </summary>
    [DataContextEntry("ImportPositionsViewModel")]	
    public class ImportPositionsViewModel : ViewModelBase, IImportPositionsViewModel, ICommandSink
    {
        #region data and definitions

        #region private data

        /// <summary>
        /// List of positions
        /// </summary>
        private ObservableCollection<Position> positions;

        /// <summary>
        /// Current selected position element inside the position collection
        /// </summary>
        private Position selectedPosition;
        #endregion

        #region commands
        #region Commands and commands sink
        /// <summary>
        /// Command to add a position
        /// </summary>
        public static RoutedCommand AddPositionCommand = new RoutedCommand();

        /// <summary>
        /// Command to remove a position
        /// </summary>
        public static RoutedCommand RemovePositionCommand = new RoutedCommand();

        /// <summary>
        /// Command to remove all positions
        /// </summary>
        public static RoutedCommand RemoveAllPositionsCommand = new RoutedCommand();

        /// <summary>
        /// Command to move a position up
        /// </summary>
        public static RoutedCommand MovePositionUpCommand = new RoutedCommand();

        /// <summary>
        /// Command to move a position down
        /// </summary>
        public static RoutedCommand MovePositionDownCommand = new RoutedCommand();
        #endregion

        /// <summary>
        /// Command sink to handle all requested commands
        /// </summary>
        private readonly CommandSink commandSink;
        #endregion
        #endregion

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public ImportPositionsViewModel()
        {
            // The sink must exist before RegisterCommands fills it; AddPosition then gives the
            // list its first position and selects it.
            this.commandSink = new CommandSink();
            this.RegisterCommands();
            this.AddPosition();
        }

        /// <summary>
        /// Register all commands
        /// </summary>
        private void RegisterCommands()
        {
            // The can-execute checks gate the actions. AddPosition has no cap of its own, so the
            // limit of 20 holds only for calls made through the command. Remove-all is enabled
            // only with more than one position, because clearing a single one would just replace
            // it with a new one.
            this.commandSink.RegisterCommand(AddPositionCommand, p => this.Positions.Count < 20, p => this.AddPosition());
            this.commandSink.RegisterCommand(RemovePositionCommand, p => this.SelectedPosition != null, p => this.RemovePosition());
            this.commandSink.RegisterCommand(RemoveAllPositionsCommand, p => this.Positions.Count > 1, p => this.RemoveAllPositions());
            this.commandSink.RegisterCommand(MovePositionUpCommand, p => this.CanMovePositionUp, p => this.MoveUpPosition());  
            this.commandSink.RegisterCommand(MovePositionDownCommand, p => this.CanMovePositionDown, p => this.MoveDownPosition());         
        }
        #endregion

        #region handling of interface IImportPositionsViewModel

        #region private methods

        /// <summary>
        /// Update all position numbers
        /// </summary>
        private void UpdatePositionNumbers()
        {
            // Numbers are 1-based list indexes. For example, after the third of three positions
            // moves up, the items at indexes 0, 1 and 2 get numbers 1, 2 and 3 again, so the moved
            // item becomes number 2.
            foreach (Position position in this.Positions)
            {
                position.PositionNumber = this.Positions.IndexOf(position) + 1;
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the List of positions
        /// </summary>
        public ObservableCollection<Position> Positions
        {
            get
            {
                // Created lazily on first read, so the getter never returns null.
                return this.positions ?? (this.positions = new ObservableCollection<Position>());
            }
            
            set
            {
                // Replacing the collection does not renumber or reselect; positions in the new
                // collection keep the numbers they already carry.
                if (this.positions != value)
                {
                    this.positions = value;
                    this.OnPropertyChanged("Positions");
                }
            }
        }

        /// <summary>
        /// Reset to default values
        /// </summary>
        public void ResetToDefaults()
        {
            // Leaves exactly one new, selected position rather than an empty list.
            this.RemoveAllPositions();
        }
              
        /// <summary>
        /// Current selected position element inside the position collection
        /// </summary>
        public Position SelectedPosition
        {
            get
            {
                return this.selectedPosition;
            }
            
            set
            {
                if (this.selectedPosition != value)
                {
                    this.selectedPosition = value;
                    this.OnPropertyChanged("SelectedPosition");
                }
            }
        }
        #endregion

        #region handling of commands

        #region private methods

        /// <summary>
        /// Move the current selected position down
        /// </summary>
        private void MoveDownPosition()
        {
            if (this.SelectedPosition != null)
            {
                // The bound check stops a move past the end; the command's can-execute applies the
                // same rule, so the command is disabled on the last entry.
                int currentPosition = this.Positions.IndexOf(this.SelectedPosition);
                if (currentPosition < this.Positions.Count - 1)
                {
                    this.Positions.Move(currentPosition, currentPosition + 1);
                    this.UpdatePositionNumbers();
                }
            }
        }

        /// <summary>
        /// Gets whether a move to the next position is possible
        /// </summary>
        protected bool CanMovePositionDown
        {
            get
            {
                // Serves as the can-execute of MovePositionDownCommand. It is false with no
                // selection, with a single position, or on the last entry.
                return (this.SelectedPosition != null) && (this.Positions.Count > 1) && (this.Positions.IndexOf(this.SelectedPosition) < this.Positions.Count - 1);
            }
        }

        /// <summary>
        /// Move the current selected position up
        /// </summary>
        private void MoveUpPosition()
        {
            if (this.SelectedPosition != null)
            {
                int currentPosition = this.Positions.IndexOf(this.SelectedPosition);
                // Index 0 is the top, so the first entry cannot move up.
                if (currentPosition > 0)
                {
                    this.Positions.Move(currentPosition, currentPosition - 1);
                    this.UpdatePositionNumbers();
                }
            }
        }

        /// <summary>
        /// Gets whether a move to the previous position is possible
        /// </summary>
        protected bool CanMovePositionUp
        {
            get
            {
                // Mirrors CanMovePositionDown, with the first entry as the blocked case.
                return (this.SelectedPosition != null) && (this.Positions.Count > 1) && (this.Positions.IndexOf(this.SelectedPosition) > 0);
            }
        }

        /// <summary>
        /// Remove the current selected position
        /// </summary>
        private void RemovePosition()
        {
            // The index is taken before removal so the selection can move to the item that slides
            // into the same slot.
            int currentPosition = this.Positions.IndexOf(this.SelectedPosition);
            this.Positions.Remove(this.SelectedPosition);

            // Add a new position if there are no more positions
            if (this.Positions.Count == 0)
            {
                // Keeps the list non-empty; AddPosition selects the new item because the list then
                // holds exactly one entry.
                this.AddPosition();
            }

            // With 3 positions and the last one (index 2) removed, Count is 2, so the index drops
            // to 1 and the new last entry is selected. Removing index 0 keeps 0 and selects the
            // former second entry. With a single position, its replacement sits at index 0 and
            // Count is 1, so index 0 is kept.
            currentPosition = currentPosition == this.Positions.Count ? currentPosition - 1 : currentPosition;
            this.SelectedPosition = this.Positions[currentPosition];
            // Renumbering closes the gap left by the removed item; for example, 1, 2, 3 with the
            // second one removed become 1, 2.
            this.UpdatePositionNumbers();
        }

        /// <summary>
        /// Remove all positions
        /// </summary>
        private void RemoveAllPositions()
        {
            // Clear followed by AddPosition leaves a single new position, which AddPosition
            // selects because Count is 1.
            this.Positions.Clear();
            this.AddPosition();
        }

        /// <summary>
        /// Add a new position
        /// </summary>
        private void AddPosition()
        {
            // New positions are appended at the end and get their number from the renumbering pass
            // that follows.
            this.Positions.Add(new Position());
            this.UpdatePositionNumbers();

            // Select the first item if it was the first one added
            if (this.Positions.Count == 1)
            {
                // Only the very first entry is selected automatically; later additions leave the
                // current selection in place.
                this.SelectedPosition = this.Positions[0];
            }
        }
        #endregion

        #region handling of ICommandSink

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="parameter">parameter passed to the command</param>
        /// <param name="handled">true if the command has been handled</param>
        /// <returns>true if the command can be executed at the moment</returns>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            // Both ICommandSink members forward to the sink filled in RegisterCommands, and the
            // handled flag comes from that sink.
            return this.commandSink.CanExecuteCommand(command, parameter, out handled);
        }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="parameter">parameter passed to the command</param>
        /// <param name="handled">true if the command has been handled</param>
        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            // Runs the action registered for the command; the can-execute predicate is evaluated
            // by the sink's can-execute path, not repeated here.
            this.commandSink.ExecuteCommand(command, parameter, out handled);
        }
        #endregion
        #endregion
        #endregion
    }
}
