/*
 * Provides the event data sent when an image analysis setting changes, and a holder for a
 * setting's four script parts: assembly names, namespaces, variable declarations and variable
 * initializations. The parts are plain strings that can be copied from another instance, saved to
 * and loaded from XML storage under fixed element names, and tested together for emptiness. On
 * save, only non-empty parts are written, and on load each element is read with an empty string as
 * its default. The comma-separated namespace list is turned into a run of using directives.
 */
using Zenlelio.Micro.Graphics;
using System;

namespace Zenlelio.Micro.Analyzing.Regions {
    #region ImageAnalysisSettingChangedEventArgs Class

    public class ImageAnalysisSettingChangedEventArgs : EventArgs {

        public ImageAnalysisSettingChangedEventArgs(bool isStepEnabled) {
            this.IsStepEnabled = isStepEnabled;
        }

        public bool IsStepEnabled { get; set; }

    }

    #endregion

    /// <summary>
    /// Holds image analysis setting expressions.
    /// </summary>
    public class ImageAnalysisSettingExpression : IXPersistable {
        #region Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string assemblyNames;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string nameSpaces;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string variableDeclarationExpression;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string variableInitializationExpression;

        #endregion

        #region Methods
        /// <summary>
        /// True only when all four parts are null or empty; null and empty count the same, so a new
        /// instance, whose fields are all null, reports empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool c1 = String.IsNullOrEmpty(AssemblyNames);
                bool c2 = String.IsNullOrEmpty(NameSpaces);
                bool c3 = String.IsNullOrEmpty(VariableDeclarationExpression);
                bool c4 = String.IsNullOrEmpty(VariableInitializationExpression);
                return c1 && c2 && c3 && c4;
            }
        }
        public string AssemblyNames {
            get { return this.assemblyNames; }
            set { this.assemblyNames = value; }
        }
        public string NameSpaces {
            get { return this.nameSpaces; }
            set { this.nameSpaces = value; }
        }
        public string VariableDeclarationExpression {
            get { return this.variableDeclarationExpression; }
            set { this.variableDeclarationExpression = value; }
        }
        public string VariableInitializationExpression {
            get { return this.variableInitializationExpression; }
            set { this.variableInitializationExpression = value; }
        }

        /// <summary>
        /// Assigns the four string references from src; src is read without a null check, so it
        /// must not be null.
        /// </summary>
        public void Copy(ImageAnalysisSettingExpression src) {
            this.AssemblyNames = src.AssemblyNames;
            this.NameSpaces = src.NameSpaces;
            this.VariableDeclarationExpression = src.VariableDeclarationExpression;
            this.VariableInitializationExpression = src.VariableInitializationExpression;
        }

        /// <summary>
        /// Sets the fields directly, so all four parts are replaced rather than merged with the
        /// current values.
        /// </summary>
        public void LoadFromXml(IXStorage st) {
            this.assemblyNames = st.GetElementValue("AssemblyNames", string.Empty);
            this.nameSpaces = st.GetElementValue("NameSpaces", string.Empty);
            this.variableDeclarationExpression = st.GetElementValue("VariableDeclarationExpression", string.Empty);
            this.variableInitializationExpression = st.GetElementValue("VariableInitializationExpression", string.Empty);
        }

        /// <summary>
        /// A null or empty part writes no element; the element names match those read in
        /// LoadFromXml.
        /// </summary>
        public void SaveToXml(IXStorage st) {
            if (!string.IsNullOrEmpty(this.AssemblyNames))
                st.SetElementValue("AssemblyNames", this.AssemblyNames);

            if (!string.IsNullOrEmpty(this.NameSpaces))
                st.SetElementValue("NameSpaces", this.NameSpaces);

            if (!string.IsNullOrEmpty(this.VariableDeclarationExpression))
                st.SetElementValue("VariableDeclarationExpression", this.VariableDeclarationExpression);

            if (!string.IsNullOrEmpty(this.VariableInitializationExpression))
                st.SetElementValue("VariableInitializationExpression", this.VariableInitializationExpression);

        }

        /// <summary>
        /// Splits NameSpaces at commas and drops empty entries. For example, "System,
        /// System.IO,,System.Linq" gives "System", " System.IO" and "System.Linq", so the result is
        /// "using System;using  System.IO;using System.Linq;", with no separators between
        /// directives and the space after the comma kept.
        /// </summary>
        internal string GetUsingExpression() {
            // Returns an empty string, not null, when there are no namespaces.
            if (string.IsNullOrEmpty(this.NameSpaces))
                return string.Empty;

            System.Text.StringBuilder expression = new System.Text.StringBuilder();

            string[] names = this.NameSpaces.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string name in names) {

                expression.AppendFormat("using {0};", name);
            }

            return expression.ToString();
        }

        #endregion
    }
}
