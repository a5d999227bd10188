/*
 * Keeps reversible commands on two stacks and steps through them. Undo takes the newest command
 * from the undo stack, undoes it and moves it to the redo stack, and Execute makes the mirror move
 * from redo to undo. Since the list is an IUnRedoCommand itself, it can be held inside another
 * list.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;
namespace Zenlelio.Micro.ViewModels
{
    public class UnRedoCommands : IUnRedoCommand
    {

        /// <summary>
        /// Both collections are used as stacks, and their last item is the next to run.
        /// </summary>
        private Collection<IUnRedoCommand> undoCommands = new Collection<IUnRedoCommand>();
        private Collection<IUnRedoCommand> redoCommands = new Collection<IUnRedoCommand>();

        public bool CanUndo
        {
            get
            {
                return undoCommands.Count != 0;
            }
        }

        public bool CanRedo
        {
            get
            {
                return redoCommands.Count != 0;
            }
        }

        /// <summary>
        /// Returns the last command processed
        /// </summary>
        public IUnRedoCommand LastCommand
        {
            // Set to the command just moved or added; left unchanged when the stack Execute or
            // Undo reads is empty.
            get;
            set;

        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            // The newest redo entry is run before it is moved, so if its Execute throws it stays
            // on the redo stack.
            if (redoCommands.Count > 0)
            {
                LastCommand = redoCommands[redoCommands.Count - 1];
                redoCommands[redoCommands.Count - 1].Execute();
                undoCommands.Add(redoCommands[redoCommands.Count - 1]);
                redoCommands.RemoveAt(redoCommands.Count - 1);
            }
        }


        /// <summary>
        /// Undoes the command.
        /// </summary>
        public void Undo()
        {
            // The same order as in Execute: if the command's Undo throws, it stays on the undo
            // stack.
            if (undoCommands.Count > 0)
            {
                LastCommand = undoCommands[undoCommands.Count - 1];
                undoCommands[undoCommands.Count - 1].Undo();
                redoCommands.Add(undoCommands[undoCommands.Count - 1]);
                undoCommands.RemoveAt(undoCommands.Count - 1);
            }
        }


        /// <summary>
        /// Adds the command into the re-do collection.
        /// </summary>
        /// <param name="command">The command.</param>
        public void AddCommand(IUnRedoCommand command)
        {
            // Queues a command without running it, for the next Execute. Queued commands run
            // newest first: adding A and then B makes Execute run B.
            LastCommand = command;
            redoCommands.Add(command);
        }


        /// <summary>
        /// Adds the command, at the same time whether the command is/not executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="executed"></param>
        public void AddCommand(IUnRedoCommand command, bool executed)
        {
            LastCommand = command;
            // true means the command already ran, so it becomes undoable and the redo stack is
            // emptied.
            if (executed == true)
            {
                undoCommands.Add(command);
                //must reset the redo command list - we can not undo command after other command was executed
                redoCommands.Clear();
            }
            else
            {
                redoCommands.Add(command);
                //must reset the undo command list - we can not undo the command that was not yet executed
                undoCommands.Clear();
            }
        }
    }
}
