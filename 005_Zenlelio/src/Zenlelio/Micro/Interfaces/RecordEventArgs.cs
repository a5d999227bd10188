using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Format and arguments of a recording event. 
    /// </summary>
    public class RecordEventArgs : EventArgs
    {
        #region Constructor
        /// <summary>
        /// Leaves Action null; the private setter means only the other constructor can set it.
        /// </summary>
        public RecordEventArgs()
        {
        }

        public RecordEventArgs(RecordedAction action)
        {
            this.Action = action;
        }
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// Gets the recorded action
        /// </summary>
        public RecordedAction Action { get; private set; }
        #endregion Public Properties
    }

    /// <summary>
    /// One recorded action: its name, kind, sender and an ordered list of name/value parameters.
    /// </summary>
    public class RecordedAction
    {
        #region Fields
        IList<Pair<string, object>> parameters;
        #endregion Fields

        #region Constructor
        public RecordedAction(string actionName, RecordedActionType actionType, object sender)
        {
            this.ActionName = actionName;
            this.ActionType = actionType;
            this.Sender = sender;
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Gets or sets the recording action type.
        /// </summary>
        public RecordedActionType ActionType { get; set; }

        /// <summary>
        /// Gets or sets the action sender.
        /// </summary>
        public object Sender { get; set; }

        /// <summary>
        /// Gets or sets the action name. The action name usually corresponds with Axiovision's binary code name for a specific macro or command.
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Gets a list of parameter names and values for the action.
        /// </summary>
        public IList<Pair<string, object>> Parameters
        {
            get
            {
                // Created on first read, so Parameters is never null and an action without
                // parameters allocates no list.
                if (parameters == null)
                {
                    parameters = new List<Pair<string, object>>();
                }
                return parameters;
            }
        }
        #endregion Public properties
    }
}
