/*
 * Builds lines of a Python script from recorded user actions and returns each action's code as a
 * string. GenerateCode first looks for a plug-in generator registered for the sender's type or any
 * of its base types; if none matches, it dispatches on the action type to private builders for
 * processing functions, file commands, acquisition runs, settings, graphics, views and
 * measurements. All builders share one table that maps each script variable to the item it names.
 * The first time an item is referenced, the builder emits a Documents.GetByName lookup line for
 * it, and later actions reuse that variable. Variable names are a lowercased type name plus a
 * per-type counter, and the table, the counters and the output-tuple counter are all cleared when
 * recording stops.
 */
namespace Zenlelio.Micro.Scripting.Recorder
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Media;
	using System.Xml.Linq;
	using Zenlelio.Micro.Acquisition;
	using Zenlelio.Micro.Analyzing;
	using Zenlelio.Micro.Application;
	using Zenlelio.Micro.Data;
	using Zenlelio.Micro.Document;
	using Zenlelio.Micro.Graphics;
	using CyriTix;
	using Zenlelio.Micro.Interfaces;
	using Zenlelio.Micro.Metadata;
	using Zenlelio.Micro.Processing.Reflection;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Scripting.Enumerations;
	using Zenlelio.Micro.Utilities;
	using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

	/// <summary>
	/// Acts as the main code generator and also hosts further ICodeGenerator plug-ins, each keyed
	/// by the full name of the class whose actions it records.
	/// </summary>
	[ComVisible(false)]
	public class PythonGenerator : ICodeGenerator
	{
		#region plug-in setup

		/// <summary>
		/// Read by SetupCodeGeneratorPlugIns right after InitializePlugIns has been called on this
		/// instance; each entry becomes one value of codeGenerators.
		/// </summary>
		[PlugInHost(typeof(PythonGenerator))]
		private List<ICodeGenerator> codeGeneratorsHostList = new List<ICodeGenerator>();
		/// <summary>
		/// Keys are full type names, from Type.FullName or from RecordedClass metadata.
		/// GenerateCode looks keys up with Type.ToString(), which gives the same text for
		/// non-generic types, so a plug-in is found for any sender whose type or base type carries
		/// that name.
		/// </summary>
		private Dictionary<string, ICodeGenerator> codeGenerators;

		/// <summary>
		/// Called once from the constructor, so a plug-in that yields no recorded class, or a
		/// second plug-in for the same class, makes construction fail with
		/// InvalidOperationException.
		/// </summary>
		private void SetupCodeGeneratorPlugIns()
		{
			AssemblyAttributeReflector.Instance.InitializePlugIns(this);
			this.codeGenerators = new Dictionary<string, ICodeGenerator>();
			foreach (ICodeGenerator generator in this.codeGeneratorsHostList)
			{
				string recordedClass = string.Empty;

				// try to infer name from generic interface
				recordedClass = this.InferRecordedClass(generator.GetType());

				if (recordedClass == string.Empty)
				{
					// try to get it as metadata
					recordedClass = AssemblyAttributeReflector.GetPlugInMetadata(generator, "RecordedClass");
				}

				// can't get recorded class by either method extending from genbase or with metadata
				if (recordedClass == string.Empty)
				{
					throw new InvalidOperationException("PythonGenerator plug-in does not derive from PythonGeneratorPlugInBase and has no RecordedClass metadata");
				}

				// Checked before Add so that a duplicate raises an InvalidOperationException
				// naming the class, rather than the dictionary's own exception.
				if (this.codeGenerators.ContainsKey(recordedClass))
				{
					throw new InvalidOperationException("Attribute reflection found two code generators for class " + recordedClass);
				}

				this.codeGenerators.Add(recordedClass, generator);
			}
		}

		/// <summary>
		/// Walks up the base-class chain until it reaches a direct child of object. For example, if
		/// Foo derives from Mid and Mid derives from
		/// PythonGeneratorPlugInBase&lt;ImageDocument&gt;, the first step looks at Mid, the
		/// recursive step finds the generic base, and the method returns the full name of
		/// ImageDocument.
		/// </summary>
		private string InferRecordedClass(Type type)
		{
			if (type.BaseType == typeof(object))
				return string.Empty;

			if (type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(PythonGeneratorPlugInBase<>))
			{
				Type[] genericArgs = type.BaseType.GetGenericArguments();
				if (genericArgs != null && genericArgs.Length > 0)
				{
					// Only the first generic argument is used, and its FullName becomes the
					// dictionary key.
					return genericArgs[0].FullName;
				}
			}
			// When the current base is not the generic plug-in base, the search continues one
			// level further up the hierarchy.
			return InferRecordedClass(type.BaseType);
		}

		#endregion

		#region Local Variables

		/// <summary>
		/// May be null when no recorder service is registered; in that case the reset-on-stop
		/// handler is never attached.
		/// </summary>
		private IRecorderService recorder;
		/// <summary>
		/// Maps each emitted script variable (the key) to a VariableHelper holding the item name,
		/// its type and, optionally, the item object. Every lookup is a linear scan over the
		/// values, so the first matching entry in enumeration order wins.
		/// </summary>
		private Dictionary<string, VariableHelper> currentVariableNames = new Dictionary<string, VariableHelper>();
		/// <summary>
		/// Holds the last number used for each document type. Counters survive the removal of
		/// single variables and are cleared only when the variable table becomes empty, so a number
		/// is never handed out twice while any variable is still registered.
		/// </summary>
		private Dictionary<string, int> variableIndexes = new Dictionary<string, int>();
		/// <summary>
		/// Suffix for the outputImagesN tuple variables written when a processing function has
		/// several outputs. It starts at 1 and goes up once per such call.
		/// </summary>
		private int imagesIndex = 1;

		#endregion

		#region ICodeGenerator implementation

		/// <summary>
		/// Constructor
		/// </summary>
		public PythonGenerator()
		{
			// Plug-ins are set up before anything else so that codeGenerators is never null when
			// GenerateCode runs.
			this.SetupCodeGeneratorPlugIns();

			this.recorder = ApplicationServiceProvider.Instance.GetService<IRecorderService>();
			if (this.recorder != null)
			{
				// Removing the handler before adding it keeps this instance subscribed exactly
				// once, because removing a handler that was not attached has no effect.
				this.recorder.RecordingStatusChanged -= new EventHandler(this.Recoder_RecordingStatusChanged);
				this.recorder.RecordingStatusChanged += new EventHandler(this.Recoder_RecordingStatusChanged);
			}
		}

		/// <summary>
		/// Converts the recorded information into code.
		/// </summary>
		public string GenerateCode(RecordedAction action)
		{
			// Plug-in generators take priority over every built-in case. An action without a
			// sender goes straight to the switch on ActionType.
			if (action.Sender != null)
			{
				// Starts at the most derived type and stops before object, so the most specific
				// registered generator wins. For example, a sender of type Derived :
				// HardwareSetting, with a generator registered only for HardwareSetting, is
				// matched on the second step.
				for (Type baseType = action.Sender.GetType(); baseType != typeof(object); baseType = baseType.BaseType)
				{
					string recordedClassName = baseType.ToString();
					if (this.codeGenerators.ContainsKey(recordedClassName))
					{
						return this.codeGenerators[recordedClassName].GenerateCode(action);
					}
				}
			}

			// Only the ShowWizard case writes into actionCode; every other handled case returns
			// directly, and unhandled action types return an empty string.
			string actionCode = string.Empty;

			switch (action.ActionType)
			{
				case RecordedActionType.ProcessingFunctionExecution:
					return this.GenerateProcessingFunctionCodelines(action);

				case RecordedActionType.FileCommand:
					return this.GenerateFileCommandCodelines(action);

				case RecordedActionType.NullValue:
					return "# Recording failed: device is null. Action: " + action.ActionName;

				case RecordedActionType.ExperimentExecution:
					// The experiment builder needs the typed HardwareExperiment, so any sender of
					// another type produces a failure comment instead of code.
					var experiment = action.Sender as HardwareExperiment;
					if (experiment != null)
					{
						return this.GenerateExperimentExecutionCodelines(action, experiment);
					}
					else
					{
						return "# Recording failed: experiment is null. Action: " + action.ActionName;
					}

				case RecordedActionType.GUIAction:
					return this.GenerateGUIActionCodelines(action);

				case RecordedActionType.GraphicElementAction:
					return this.GenerateGraphicElementActionCodelines(action);

				case RecordedActionType.WizardExecution:
					// The action name is placed between the quotes as it stands, without escaping.
					actionCode = "Zen.Application.ShowWizard(\"" + action.ActionName + "\")";
					break;

				case RecordedActionType.SettingsExecution:
					if (action.Sender != null)
					{
						// The sender is passed on as the setting itself; the settings builder then
						// switches on the short name of its runtime type.
						return this.GenerateSettingsExecutionCodelines(action, action.Sender);
					}
					else
					{
						return "# Recording failed: setting is null. Action: " + action.ActionName;
					}

				case RecordedActionType.AnalysisExecution:
					return this.GenerateAnalysisExecutionCodelines(action);

				case RecordedActionType.InteractiveMeasurementExecution:
					return this.GenerateInteractiveMeasurementExecutionCodelines(action);

				default:
					break;
			}

			return actionCode;
		}

		/// <summary>
		/// Checks if the document name has already an entry in the dictionary.
		/// </summary>
		public string CheckDocumentVariableName(string documentName)
		{
			// Matches on the stored item name only and returns the first key found, or null when
			// no variable names that item. Because a string argument selects this overload,
			// callers that pass a name, such as element.Name or a file name, never match by object
			// reference.
			foreach (KeyValuePair<string, VariableHelper> dic in this.currentVariableNames)
			{
				if (dic.Value.ItemName == documentName)
				{
					return dic.Key;
				}
			}

			return null;
		}

		/// <summary>
		/// Checks if the object has already an entry in the dictionary.
		/// </summary>
		public string CheckDocumentVariableName(object objectItem)
		{
			// Matches either the same object reference or an equal Name, which is read by
			// reflection. A document object that was registered earlier under the same name is
			// therefore still found after it has been replaced by a new instance.
			string objectName = this.RetrieveNameFromObject(objectItem);

			foreach (KeyValuePair<string, VariableHelper> dic in this.currentVariableNames)
			{
				if (dic.Value.Item == objectItem || objectName == dic.Value.ItemName)
				{
					return dic.Key;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a new import variable.
		/// </summary>
		public string GetNewVariableName(string itemName, string documentType, object item = null)
		{
			// get the next index
			int index = 1;
			// The first request for a type yields index 1, and each later request adds one. For
			// example, asking three times for type Image gives image1, image2 and image3, because
			// the type is lowercased before the number is appended.
			if (!this.variableIndexes.ContainsKey(documentType))
			{
				this.variableIndexes.Add(documentType, index);
			}
			else
			{
				index = this.variableIndexes[documentType];
				index++;
				this.variableIndexes[documentType] = index;
			}

			string variable = documentType.ToLower() + index.ToString();
			// The new name is registered at once, so a later CheckDocumentVariableName call finds
			// it even before any line that assigns it has been emitted. The item argument may be
			// null, in which case only name matching can find the entry.
			this.currentVariableNames.Add(variable, new VariableHelper(itemName, documentType, item));

			return variable;
		}

		/// <summary>
		/// Converts multiples strings into a readable python string
		/// </summary>
		public string ValueConverter(string value)
		{
			// Formats numbers for the script in invariant culture, passing 2 as the second
			// argument to GetInvariantStringFromDouble. Text that contains commas is treated as a
			// list: "1.5,2" is split into two parts, each is parsed invariantly, and the formatted
			// parts are joined with ", ".
			string strConvertedValue = string.Empty;

			string[] valuesArray = value.Split(new char[] { ',' });
			if (valuesArray.Length > 1)
			{
				foreach (string subValue in valuesArray)
				{
					strConvertedValue += strConvertedValue == string.Empty ? string.Empty : ", ";
					// A list part that cannot be parsed reaches the formatter as double.NaN,
					// because that is the fallback passed to GetDoubleFromInvariantString.
					strConvertedValue += PropertyConverter.GetInvariantStringFromDouble(PropertyConverter.GetDoubleFromInvariantString(subValue, double.NaN), 2);
				}

				return strConvertedValue;
			}
			else
			{
				double temp = 0;
				// A single value is parsed with the current culture, which matches values that
				// callers produce with double.ToString(). Text that does not parse as a number is
				// returned with its CRLF pairs removed.
				if (double.TryParse(value, out temp))
				{
					return PropertyConverter.GetInvariantStringFromDouble(temp, 2);
				}

				return value.Replace("\r\n", string.Empty);
			}
		}

		#endregion

		#region private functions

		[Obsolete]
		private string GetParameterValueString(string[] parameters, string name, Type type, object defaultValue, string index)
		{
			string indexStr = "0";
			if (index != "all" && index != "none")
			{
				indexStr = index;
			}

			foreach (string part in parameters)
			{
				if ((index != "none" && part.ToLower().StartsWith(name.ToLower() + "[" + indexStr + "]")) || ((index == "all" || index == "none") && part.ToLower().StartsWith(name.ToLower() + ":")))
				{
					string defaultStr = part.Substring(part.IndexOf(':') + 2);
					if (defaultValue != null && defaultStr == defaultValue.ToString())
					{
						return string.Empty;
					}

					if (type.IsValueType)
					{
						if (type.IsEnum)
						{
							return type.Name + "." + part.Substring(part.IndexOf(':') + 2);
						}

						return part.Substring(part.IndexOf(':') + 2);
					}

					if (type == typeof(string))
					{
						return "'" + part.Substring(part.IndexOf(':') + 2) + "'";
					}

					return type.ToString() + "<" + part.Substring(part.IndexOf(':') + 2) + ">";
				}
			}

			return string.Empty;
		}

		private string GenerateInteractiveMeasurementExecutionCodelines(RecordedAction action)
		{
			string codelines = string.Empty;

			switch (action.ActionName)
			{
				case "InteractiveMeasure":
					// Direct cast, so any sender that is not an InteractiveMeasureProgram throws
					// InvalidCastException instead of producing a comment.
					InteractiveMeasureProgram program = (InteractiveMeasureProgram)action.Sender;

					string measurementSequenceSettingsDocument = this.CheckDocumentVariableName(program);
					if (string.IsNullOrEmpty(measurementSequenceSettingsDocument))
					{
						measurementSequenceSettingsDocument = this.GetNewVariableName(program.Name, program.DocumentType, program);
						// Emitted lines come out in this order: the settings lookup, then the
						// image lookup, then the measure call. Each lookup appears only when its
						// variable is new.
						codelines = measurementSequenceSettingsDocument + " = Zen.Measurement.MeasurementSequenceSettings.GetByName(\"" + program.Name + "\")" + Environment.NewLine;
					}

					// The image to measure is taken from the container's current document, not
					// from the recorded action.
					DocumentBase currentImageDocument = DocumentContainerArea.Instance.CurrentDocument;

					string currentImageDocumentVariable = this.CheckDocumentVariableName(currentImageDocument);
					if (string.IsNullOrEmpty(currentImageDocumentVariable))
					{
						currentImageDocumentVariable = this.GetNewVariableName(currentImageDocument.Name, currentImageDocument.DocumentType, currentImageDocument);
						codelines += currentImageDocumentVariable + " = Zen.Application.Documents.GetByName(\"" + currentImageDocument.Name + "\")" + Environment.NewLine;
					}

					codelines += "Zen.Measurement.MeasureSequenceInteractive(" + currentImageDocumentVariable + ", " + measurementSequenceSettingsDocument + ")" + Environment.NewLine;
					break;

				case "CreateMeasurementsDocument":
					DocumentBase document = action.Sender as DocumentBase;

					string selectedDocumentVariable = this.CheckDocumentVariableName(document);
					if (string.IsNullOrEmpty(selectedDocumentVariable))
					{
						selectedDocumentVariable = this.GetNewVariableName(document.Name, document.DocumentType, document);
						codelines = selectedDocumentVariable + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
					}

					// The new TableDocument is created only to supply a name for a fresh DataTable
					// variable. The table itself is produced in the script by MeasureToTable.
					var tableDocument = new TableDocument();
					string tableDocumentVariable = this.GetNewVariableName(tableDocument.Name, "DataTable", tableDocument);
					// The result is added to the document list so that later script lines can
					// refer to it. The last line carries no trailing newline.
					codelines = codelines + tableDocumentVariable + " = Zen.Measurement.MeasureToTable(" + selectedDocumentVariable + ")" + Environment.NewLine + "Zen.Application.Documents.Add(" + tableDocumentVariable + ")";
					break;
			}

			return codelines;
		}

		private string GenerateAnalysisExecutionCodelines(RecordedAction action)
		{
			string codelines = string.Empty;

			// The image comes from the current document, while the analysis setting comes from the
			// action's sender.
			DocumentBase currentDocument = DocumentContainerArea.Instance.CurrentDocument;

			string selectedDocument = this.CheckDocumentVariableName(currentDocument);
			if (string.IsNullOrEmpty(selectedDocument))
			{
				selectedDocument = this.GetNewVariableName(currentDocument.Name, currentDocument.DocumentType, currentDocument);
				codelines = selectedDocument + " = Zen.Application.Documents.GetByName(\"" + currentDocument.Name + "\")" + Environment.NewLine;
			}

			var document = action.Sender as DocumentBase;

			string name = document.Name;
			// The setting file's extension is stripped, and the bare name is what the generated
			// Load call receives.
			name = name.Replace(".czias", string.Empty);

			string imageAnalysisSetting = this.CheckDocumentVariableName(document);

			// need to load the file already because the source is not set by not interactive measurement
			if (string.IsNullOrEmpty(imageAnalysisSetting))
			{
				imageAnalysisSetting = this.GetNewVariableName(document.Name, document.DocumentType, document);
				// The script variable is the registered name with every "image" removed. If the
				// registered name were imageanalysissetting1, the script would use
				// analysissetting1. Every later use applies the same Replace, so the script names
				// stay consistent with each other.
				codelines = codelines + imageAnalysisSetting.Replace("image", string.Empty) + " = ZenImageAnalysisSetting()" + Environment.NewLine + imageAnalysisSetting.Replace("image", string.Empty) + ".Load(\"" + name + "\")" + Environment.NewLine;
			}

			string analysisAction = string.Empty;

			// Only these three action names become the method called on the analysis API; the
			// action name is copied into the call unchanged.
			switch (action.ActionName)
			{
				case "StartAnalysisSettingWizard":
					analysisAction = "StartAnalysisSettingWizard";
					break;

				case "AnalyzeInteractive":
					analysisAction = "AnalyzeInteractive";
					break;

				case "Analyze":
					analysisAction = "Analyze";
					break;

				default:
					break;
			}

			codelines = codelines + "Zen.Analyzing." + analysisAction + "(" + selectedDocument + ", " + imageAnalysisSetting.Replace("image", string.Empty) + ")";

			return codelines;
		}

		private string GenerateGUIActionCodelines(RecordedAction action)
		{
			string codelines = string.Empty;
			string selectedDocument = string.Empty;
			DocumentBase document = null;

			switch (action.ActionName)
			{
				case "ChartDisplayOptions":
					// The sender arrives as a boxed int and is unboxed before being cast to
					// TableLayoutType, so a sender of any other boxed type throws. The enum's
					// ToString supplies the member name written into the script.
					int tableLayoutType = (int)action.Sender;
					ChartAndTableDisplayOptions layoutType = (ChartAndTableDisplayOptions)tableLayoutType;
					document = DocumentContainerArea.Instance.CurrentDocument;
					codelines = this.GetViewsCodeline(document, out selectedDocument);
					// The Views variable used here is the one that GetViewsCodeline created or
					// found for this document.
					codelines += selectedDocument + "Views.ActiveView.Layout = TableLayoutType." + layoutType;
					break;

				case "SelectedChartType":
					document = DocumentContainerArea.Instance.CurrentDocument;

					codelines = this.GetViewsCodeline(document, out selectedDocument);
					// The sender's ToString output is used directly as the TableChartType member
					// name.
					codelines += selectedDocument + "Views.ActiveView.ChartType = TableChartType." + action.Sender.ToString();
					break;

				case "DocumentSelected":
					document = action.Sender as DocumentBase;

					selectedDocument = this.CheckDocumentVariableName(document);
					if (string.IsNullOrEmpty(selectedDocument))
					{
						selectedDocument = this.GetNewVariableName(document.Name, document.DocumentType, document);
						codelines = selectedDocument + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
					}

					// Makes the selected document the script's active document, after a lookup
					// line if this is the first time the document is referenced.
					codelines = codelines + "Zen.Application.Documents.ActiveDocument = " + selectedDocument;
					break;

				case "OverlayCommandShowBoundingBox":
					// All four overlay toggles share one helper, which differs only in the
					// Graphics method name it writes.
					codelines = this.GenerateAddionalGraphicElementActionCodelines("ShowBoundingBox");
					break;

				case "OverlayCommandHideBoundingBox":
					codelines = this.GenerateAddionalGraphicElementActionCodelines("HideBoundingBox");
					break;

				case "OverlayCommandShowGrid":
					codelines = this.GenerateAddionalGraphicElementActionCodelines("ShowGrid");
					break;

				case "OverlayCommandHideGrid":
					codelines = this.GenerateAddionalGraphicElementActionCodelines("HideGrid");
					break;

				case "ViewNameChanged":
					var viewInfo = action.Sender as ViewInfo;
					if (viewInfo == null)
					{
						return "# Recording failed: view info is null. Action: " + action.ActionName;
					}

					// A view is recorded only when "Image" plus its name is a member of
					// ZenDocumentView; otherwise nothing is emitted. For example, a view named
					// Gallery needs a member called ImageGallery.
					var viewEnumName = "Image" + viewInfo.Name;
					if (!Enum.IsDefined(typeof(ZenDocumentView), viewEnumName))
					{
						break;
					}

					document = viewInfo.Document as DocumentBase;

					codelines = this.GetViewsCodeline(document, out selectedDocument);
					codelines += selectedDocument + "Views.ActiveViewType = ZenDocumentView." + viewEnumName;
					break;

				case "BurnInAnnotations":
					document = action.Sender as DocumentBase;

					selectedDocument = this.CheckDocumentVariableName(document);
					if (string.IsNullOrEmpty(selectedDocument))
					{
						selectedDocument = this.GetNewVariableName(document.Name, document.DocumentType, document);
						codelines = selectedDocument + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
					}

					// The burned-in result is read from the OutputImage parameter and always gets
					// a new variable, because it is a new document.
					var newDocument = action.Parameters.SingleOrDefault(i => i.First == "OutputImage").Second as DocumentBase;
					string newDocumentVariable = this.GetNewVariableName(newDocument.Name, newDocument.DocumentType, newDocument);

					// The script creates the new image from the source variable and adds it to the
					// document list, matching the document the application produced.
					codelines = codelines + newDocumentVariable + " = " + selectedDocument + ".BurnInGraphics()" + Environment.NewLine +
						"Zen.Application.Documents.Add(" + newDocumentVariable + ")";
					break;

				default:
					break;
			}

			return codelines;
		}

		/// <summary>
		/// Makes sure the current document has a variable, emitting its lookup first when needed,
		/// then calls the named parameterless method on its Graphics.
		/// </summary>
		private string GenerateAddionalGraphicElementActionCodelines(string graphicAction)
		{
			string codelines = string.Empty;

			DocumentBase document = DocumentContainerArea.Instance.CurrentDocument;

			string selectedDocument = this.CheckDocumentVariableName(document);
			if (string.IsNullOrEmpty(selectedDocument))
			{
				selectedDocument = this.GetNewVariableName(document.Name, document.DocumentType, document);
				codelines = selectedDocument + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
			}

			codelines = codelines + selectedDocument + ".Graphics." + graphicAction + "()";

			return codelines;
		}

		/// <summary>
		/// IsDrawingFinished creates the element in the script with all its style lines. Every
		/// other action name writes a single property change onto a variable for an element that
		/// already exists.
		/// </summary>
		private string GenerateGraphicElementActionCodelines(RecordedAction action)
		{
			string codelines = string.Empty;

			DocumentBase document = DocumentContainerArea.Instance.CurrentDocument;

			string selectedDocument = this.CheckDocumentVariableName(document);
			if (string.IsNullOrEmpty(selectedDocument))
			{
				selectedDocument = this.GetNewVariableName(document.Name, document.DocumentType, document);
				codelines = selectedDocument + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
			}

			var element = action.Sender as GraphicElement;
			if (element == null)
			{
				return "# Could not record action for graphic element";
			}

			// The category is turned into a ZenGraphicCategory member name by removing "Graphics";
			// a category called LineGraphics, for example, becomes Line.
			string elementType = element.Category.Replace("Graphics", string.Empty);
			string importingVariable;

			if (action.ActionName == "IsDrawingFinished")
			{
				importingVariable = this.GetNewVariableName(element.Name, element.Category.Replace("Graphics", string.Empty), element);

				// Scale bars use a dedicated insert call and return at once, so no bounds, colour
				// or thickness lines follow for them.
				if (element is ScaleBarGraphics)
				{
					codelines = codelines + importingVariable + " = " + selectedDocument + ".InsertDefaultScaleBarGraphic()" + Environment.NewLine;
					return codelines;
				}

				if (!Enum.IsDefined(typeof(ZenGraphicCategory), elementType))
				{
					return "# Could not record action for " + elementType + " graphic element" + Environment.NewLine;
				}

				codelines = codelines + importingVariable + " = " + selectedDocument + ".Graphics.Add(ZenGraphicCategory." + elementType + ")" + Environment.NewLine;

				Rect rect = element.Bounds;

				if (element is TextBoxGraphics)
				{
					// Frequent-annotation text boxes take their text from a data source, so only
					// plain text boxes get the default text line.
					if (!(element is FrequentAnnotationsGraphics))
					{
						// not frequent annotation; has no list of prepared frequent texts
						// -> insert default text
						codelines = codelines + importingVariable + ".Text = " + '"' + "Enter individual text here..." + '"' + Environment.NewLine;
					}

					// Bounds are written only when a Custom text element exists. Relative-to-text
					// positioning sets a flag instead of fixed bounds.
					GraphicElementText textElement = element.TextCollection.GetTextElement("Custom");
					if (textElement != null)
					{
						if (textElement.PositionType == GraphicElementText.TextPositionType.RelativeToText)
						{
							codelines = codelines + importingVariable + ".SetBoundRelativeToText = True" + Environment.NewLine;
						}
						else
						{
							// Convert.ToInt32 rounds half to even, so a left edge of 10.5 becomes
							// 10 and one of 11.5 becomes 12.
							codelines = codelines + importingVariable + ".SetBounds(" +
								Convert.ToInt32(rect.Left).ToString() + ", " +
								Convert.ToInt32(rect.Top).ToString() + ", " +
								Convert.ToInt32(rect.Width).ToString() + ", " +
								Convert.ToInt32(rect.Height).ToString() + ")" + Environment.NewLine;
						}
					}
				}
				else if (element is LineGraphics)
				{
					var lineElement = element as LineGraphics;
					// Each coordinate is formatted invariantly for the script.
					codelines = codelines + importingVariable + ".X1 = " + PropertyConverter.GetInvariantStringFromDouble(lineElement.X1, 2) + Environment.NewLine;
					codelines = codelines + importingVariable + ".X2 = " + PropertyConverter.GetInvariantStringFromDouble(lineElement.X2, 2) + Environment.NewLine;
					codelines = codelines + importingVariable + ".Y1 = " + PropertyConverter.GetInvariantStringFromDouble(lineElement.Y1, 2) + Environment.NewLine;
					codelines = codelines + importingVariable + ".Y2 = " + PropertyConverter.GetInvariantStringFromDouble(lineElement.Y2, 2) + Environment.NewLine;
				}
				else if (element is PolygonGraphics)
				{
					var polygonElement = element as PolygonGraphics;
					// Builds one flat list of x and y pairs. Points (1.4, 2.6) and (3, 4) give
					// "pointsArray = [1, 3, 3, 4" before the closing bracket is added.
					codelines = codelines + "pointsArray = [";
					foreach (Point point in polygonElement.Points)
					{
						codelines = codelines + Convert.ToInt32(point.X).ToString() + ", " + Convert.ToInt32(point.Y).ToString() + ", ";
					}

					// Removes the ", " that follows the last coordinate.
					codelines = codelines.Remove(codelines.Length - 2, 2);

					codelines = codelines + "]" + Environment.NewLine;
					codelines = codelines + importingVariable + ".SetPoints(pointsArray)" + Environment.NewLine;
				}
				else
				{
					codelines = codelines + importingVariable + ".SetBounds(" +
						Convert.ToInt32(rect.Left).ToString() + ", " +
						Convert.ToInt32(rect.Top).ToString() + ", " +
						Convert.ToInt32(rect.Width).ToString() + ", " +
						Convert.ToInt32(rect.Height).ToString() + ")" + Environment.NewLine;
				}

				// GetDataSource returns text that begins with a dot, or null, so it is appended
				// straight after the variable name.
				string dataSourceString = this.GetDataSource(element.DataSource);
				if (!string.IsNullOrEmpty(dataSourceString))
				{
					codelines = codelines + importingVariable + dataSourceString;
				}

				codelines = codelines + importingVariable + ".Thickness = " + Convert.ToInt32(element.StrokeThickness).ToString() + Environment.NewLine;
				codelines = codelines + importingVariable + ".StrokeColor = " + this.GetColor(element.Stroke) + Environment.NewLine;
				codelines = codelines + importingVariable + ".TextColor = " + this.GetColor(element.Foreground) + Environment.NewLine;
				// Boolean.ToString yields True or False, which are also Python's literals.
				codelines = codelines + importingVariable + ".IsMeasurementVisible = " + element.IsMeasurementVisible.ToString() + Environment.NewLine;
			}
			else
			{
				string lines = string.Empty;

				// Each case writes one attribute line that starts with a dot. An action name not
				// listed here leaves lines empty, and only a document lookup line can then be
				// returned.
				switch (action.ActionName)
				{
					case "DataSource":
						lines = this.GetDataSource(element.DataSource);
						break;

					case "Stroke":
						lines = ".StrokeColor = " + this.GetColor(element.Stroke) + Environment.NewLine;
						break;

					case "Foreground":
						lines = ".TextColor = " + this.GetColor(element.Foreground) + Environment.NewLine;
						break;

					case "IsMeasurementVisible":
						lines = ".IsMeasurementVisible = " + element.IsMeasurementVisible.ToString() + Environment.NewLine;
						break;

					case "StrokeThickness":
						lines = ".Thickness = " + Convert.ToInt32(element.StrokeThickness).ToString() + Environment.NewLine;
						break;
				}

				if (!string.IsNullOrEmpty(lines))
				{
					// The element is looked up by name. When it is new, its GetById line is
					// written only if the element belongs to the current image's metadata layers;
					// this path casts the current document to ImageDocument.
					string tempVariable = this.CheckDocumentVariableName(element.Name);
					if (string.IsNullOrEmpty(tempVariable))
					{
						tempVariable = this.GetNewVariableName(element.Name, element.Category.Replace("Graphics", string.Empty));
						if (((ImageDocument)document).Metadata.Layers.GetAllElements().Contains(element))
						{
							codelines = codelines + tempVariable + " = " + selectedDocument + ".Graphics.GetById('" + element.DisplayId + "')" + Environment.NewLine;
						}
					}

					codelines = codelines + tempVariable + lines;
				}
			}

			return codelines;
		}

		/// <summary>
		/// Turns a solid brush into a named colour when its colour equals one of the Colors
		/// properties, and otherwise into FromRgb(R, G, B), which drops alpha. Opaque pure red, for
		/// example, becomes ZenColors.Red. Colours that share a value, such as Aqua and Cyan,
		/// resolve to whichever property reflection lists first. A brush that is not a
		/// SolidColorBrush gives an empty string.
		/// </summary>
		private string GetColor(Brush brush)
		{
			var colorBrush = brush as SolidColorBrush;
			string color = string.Empty;
			if (colorBrush != null)
			{
				Type colorType = typeof(Colors);
				foreach (PropertyInfo colorProperty in colorType.GetProperties())
				{
					if ((Color)colorProperty.GetValue(null, null) == colorBrush.Color)
					{
						color = colorProperty.Name;
						break;
					}
				}

				if (!string.IsNullOrEmpty(color))
				{
					color = "ZenColors." + color;
				}
				else
				{
					color = "ZenColor.FromRgb(" + colorBrush.Color.R.ToString() + ", " + colorBrush.Color.G.ToString() + ", " + colorBrush.Color.B.ToString() + ")";
				}
			}

			return color;
		}

		/// <summary>
		/// The two prefix checks come first, so sources that start with those names but carry more
		/// text still map to the enum member. Other enum names map directly,
		/// CustomFrequentAnnotation gives no line, and any other text becomes a quoted DataSource
		/// assignment. Null or empty input returns null, which every caller checks for.
		/// </summary>
		private string GetDataSource(string dataSource)
		{
			if (!string.IsNullOrEmpty(dataSource))
			{
				if (dataSource.StartsWith("ImageRelativeTime"))
				{
					return ".SetDataSource(FrequentAnnotationDataSource.ImageRelativeTime)" + Environment.NewLine;
				}
				else if (dataSource.StartsWith("ImageRelFocusPosition"))
				{
					return ".SetDataSource(FrequentAnnotationDataSource.ImageRelFocusPosition)" + Environment.NewLine;
				}
				else if (Enum.IsDefined(typeof(FrequentAnnotationDataSource), dataSource))
				{
					return ".SetDataSource(FrequentAnnotationDataSource." + dataSource + ")" + Environment.NewLine;
				}
				else if (dataSource != "CustomFrequentAnnotation")
				{
					return ".DataSource = " + '"' + dataSource + '"' + Environment.NewLine;
				}
			}

			return null;
		}

		private string GenerateSettingsExecutionCodelines(RecordedAction action, object setting)
		{
			string codelines = string.Empty;

			Type settingType = setting.GetType();

			// Callers pass document-based settings only; settingItem is dereferenced without a
			// null check.
			var settingItem = setting as Document.DocumentBase;

			string fileName = string.Empty;
			if (settingItem.FileInfo != null)
			{
				// Backslashes are doubled so the path is valid inside a Python string literal:
				// C:\a\b becomes C:\\a\\b.
				fileName = settingItem.FileInfo.FullName.Replace("\\", "\\\\");
			}

			// Looked up by the setting's name, so a variable registered earlier for a same-named
			// setting is reused.
			string settingVariable = this.CheckDocumentVariableName(settingItem.Name);
			string otherFileName = string.Empty;
			// OtherFileName is optional. SingleOrDefault returns null when it is absent and throws
			// InvalidOperationException if two parameters share that name.
			var otherFileNameParameter = action.Parameters.SingleOrDefault(i => i.First == "OtherFileName");
			if (otherFileNameParameter != null)
			{
				otherFileName = (string)otherFileNameParameter.Second;
				otherFileName = otherFileName.Replace("\\", "\\\\");
			}

			// Matches the short runtime type name, so a subclass with a different name falls
			// through to the default case and gets no code.
			switch (settingType.Name)
			{
				case "HardwareSetting":
					switch (action.ActionName)
					{
						case "ApplyHardwareSetting":
							if (string.IsNullOrEmpty(settingVariable))
							{
								// Registered without the item object, so later lookups can match
								// this setting only by name.
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = Zen.Devices.HardwareSettings.GetByName(\"" + settingItem.Name + "\")" + Environment.NewLine;
							}

							codelines = codelines + "Zen.Devices.ApplyHardwareSetting(" + settingVariable + ")";
							break;

						case "GetHardwareSetting":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
							}

							// Reading the hardware setting always assigns the variable anew and
							// then makes it the active setting, whether or not the variable
							// existed before.
							codelines = settingVariable + " = Zen.Devices.ReadHardwareSetting()" + Environment.NewLine;
							codelines = codelines + "Zen.Devices.HardwareSettings.ActiveHardwareSetting = " + settingVariable;
							break;

						default:
							// Other hardware-setting actions use the shared template, with the
							// active hardware setting as the target for save, rename and delete.
							codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenHardwareSetting", "Zen.Devices.HardwareSettings.ActiveHardwareSetting", "Zen.Devices.HardwareSettings", settingItem, settingVariable, otherFileName);
							break;
					}
					break;

				case "HardwareExperiment":
					codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenExperiment", "Zen.Acquisition.Experiments.ActiveExperiment", "Zen.Acquisition.Experiments", settingItem, settingVariable, otherFileName);
					break;

				case "CameraSetting":
					switch (action.ActionName)
					{
						case "ItemChanged":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = Zen.Acquisition.CameraSettings.GetByName(\"" + settingItem.Name + "\")" + Environment.NewLine;
							}

							codelines = codelines + "Zen.Acquisition.ActiveCamera.ApplyCameraSetting(" + settingVariable + ")";
							break;

						// An explicit OtherFileName replaces the setting's own path as the file to
						// load. The create, load and add lines are written only for a new
						// variable, and the apply line is always written.
						case "Import":
							if (!string.IsNullOrEmpty(otherFileName))
							{
								fileName = otherFileName;
							}

							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = ZenCameraSetting()" + Environment.NewLine;
								codelines = codelines + settingVariable + ".Load(\"" + fileName + "\")" + Environment.NewLine;
								codelines = codelines + "Zen.Acquisition.CameraSettings.Add(" + settingVariable + ")" + Environment.NewLine;
							}

							codelines = codelines + "Zen.Acquisition.ActiveCamera.ApplyCameraSetting(" + settingVariable + ")";
							break;

						case "Export":
							if (!string.IsNullOrEmpty(otherFileName))
							{
								fileName = otherFileName;
							}

							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = Zen.Acquisition.CameraSettings.GetByName(\"" + settingItem.Name + "\")" + Environment.NewLine;
							}

							codelines = codelines + settingVariable + ".SaveAs(\"" + fileName + "\")";
							break;

						// The delete line uses the variable, and afterwards every variable
						// registered under this setting's name is dropped so it cannot be reused.
						case "Delete":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = Zen.Acquisition.ActiveCamera.ReadCameraSetting()" + Environment.NewLine;
							}

							codelines = codelines + "Zen.Acquisition.CameraSettings.Delete(" + settingVariable + ")";
							this.RemoveItemsFromDictionary(settingItem.Name);
							break;

						case "SaveAs":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								if (!string.IsNullOrEmpty(otherFileName))
								{
									// When OtherFileName is given, it is used as the name to look
									// up, while SaveAs still writes to the setting's own path.
									codelines = settingVariable + " = Zen.Acquisition.CameraSettings.GetByName(\"" + otherFileName + "\")" + Environment.NewLine;
								}
								else
								{
									codelines = settingVariable + " = Zen.Acquisition.CameraSettings.GetByName(\"" + settingItem.Name + "\")" + Environment.NewLine;
								}
							}

							codelines = codelines + settingVariable + ".SaveAs(\"" + fileName + "\")";
							break;

						case "Save":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = Zen.Acquisition.CameraSettings.GetByName(\"" + settingItem.Name + "\")" + Environment.NewLine;
							}

							codelines = codelines + settingVariable + ".Save()";
							break;

						case "New":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
							}

							// New always writes the full create, save, add and apply sequence and
							// does not depend on whether the variable existed before.
							codelines = settingVariable + " = ZenCameraSetting()" + Environment.NewLine;
							codelines = codelines + settingVariable + ".SaveAs(\"" + fileName + "\")" + Environment.NewLine;
							codelines = codelines + "Zen.Acquisition.CameraSettings.Add(" + settingVariable + ")" + Environment.NewLine;
							codelines = codelines + "Zen.Acquisition.ActiveCamera.ApplyCameraSetting(" + settingVariable + ")";
							break;

						case "Rename":
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
								codelines = settingVariable + " = Zen.Acquisition.ActiveCamera.ReadCameraSetting()" + Environment.NewLine;
							}

							// Rename receives the escaped full path of the setting's file as its
							// argument.
							codelines = codelines + settingVariable + ".Rename(\"" + fileName + "\")";
							break;

						default:
							codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenCameraSetting", "Zen.Acquisition.ActiveCamera.ReadCameraSetting()", "Zen.Acquisition.CameraSettings", settingItem, settingVariable, otherFileName);
							break;
					}
					break;

				case "DisplaySettingDocument":
					switch (action.ActionName)
					{
						case "Copy":
							// Copy clones the current document's display setting into a script
							// variable named after the document variable. With image1, for
							// example, the script gets image1DisplaySetting =
							// image1.DisplaySetting.Clone(), and that text is stored as the item
							// name of a new entry of type DisplaySetting.
							var currentDocument = DocumentContainerArea.Instance.CurrentDocument;

							// selected document equal to sender document!
							settingVariable = this.CheckDocumentVariableName(currentDocument);
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(currentDocument.Name, currentDocument.DocumentType, currentDocument);
								codelines = settingVariable + " = Zen.Application.Documents.GetByName(\"" + currentDocument.Name + "\")" + Environment.NewLine;
							}

							codelines = codelines + settingVariable + "DisplaySetting = " + settingVariable + ".DisplaySetting.Clone()" + Environment.NewLine;
							// SingleOrDefault throws when more than one key contains
							// displaysetting, so the old copy is unregistered before the new one
							// is added; this keeps Copy and Paste working from a single entry.
							KeyValuePair<string, VariableHelper> tempKey = this.currentVariableNames.SingleOrDefault(i => i.Key.ToLower().Contains("displaysetting"));
							if (tempKey.Key != null && !string.IsNullOrEmpty(tempKey.Value.ItemName))
							{
								this.RemoveItemsFromDictionary(tempKey.Value.ItemName);
							}

							this.GetNewVariableName(settingVariable + "DisplaySetting", "DisplaySetting");
							break;

						case "Paste":
							// Required parameter: it is unboxed directly, so it must be present
							// and must hold a bool.
							bool isMergeColorSettings = (bool)action.Parameters.SingleOrDefault(i => i.First == "IsMergeColorSetting").Second;

							// selected document equal to sender document!
							currentDocument = DocumentContainerArea.Instance.CurrentDocument;
							settingVariable = this.CheckDocumentVariableName(currentDocument);
							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(currentDocument.Name, currentDocument.DocumentType, currentDocument);
								codelines = settingVariable + " = Zen.Application.Documents.GetByName(\"" + currentDocument.Name + "\")" + Environment.NewLine;
							}

							tempKey = this.currentVariableNames.SingleOrDefault(i => i.Key.ToLower().Contains("displaysetting"));
							if (tempKey.Key != null && !string.IsNullOrEmpty(tempKey.Value.ItemName))
							{
								// A copied setting is pasted through the variable name stored as
								// that entry's item name, for example image1DisplaySetting.
								codelines = codelines + settingVariable + ".SetDisplaySetting(" + tempKey.Value.ItemName + ", " + isMergeColorSettings.ToString() + ")";
							}
							else
							{
								// With no copied setting registered, the script loads one from the
								// clipboard into a new variable and registers it the same way Copy
								// does.
								string newVariable = settingVariable + "DisplaySetting";
								codelines = codelines + newVariable + " = ZenDisplaySetting()" + Environment.NewLine;
								codelines = codelines + newVariable + ".LoadFromClipboard()" + Environment.NewLine;
								codelines = codelines + settingVariable + ".SetDisplaySetting(" + newVariable + ", " + isMergeColorSettings.ToString() + ")" + Environment.NewLine;
								this.GetNewVariableName(settingVariable + "DisplaySetting", "DisplaySetting");
							}
							break;

						case "Import":
							// Import loads the setting from its own file path and applies it to
							// the current document, looked up by name, with the recorded merge
							// flag.
							isMergeColorSettings = (bool)action.Parameters.SingleOrDefault(i => i.First == "IsMergeColorSetting").Second;

							currentDocument = DocumentContainerArea.Instance.CurrentDocument;
							string tempVariable = this.CheckDocumentVariableName(currentDocument.Name);
							if (string.IsNullOrEmpty(tempVariable))
							{
								tempVariable = this.GetNewVariableName(currentDocument.Name, currentDocument.DocumentType);
								codelines = tempVariable + " = Zen.Application.Documents.GetByName(\"" + currentDocument.Name + "\")" + Environment.NewLine;
							}

							if (string.IsNullOrEmpty(settingVariable))
							{
								settingVariable = this.GetNewVariableName(settingItem.Name, settingItem.DocumentType);
							}

							codelines = codelines + settingVariable + " = ZenDisplaySetting()" + Environment.NewLine + settingVariable + ".Load(\"" + fileName + "\")" + Environment.NewLine;
							codelines = codelines + tempVariable + ".SetDisplaySetting(" + settingVariable + ", " + isMergeColorSettings.ToString() + ")" + Environment.NewLine;
							break;

						default:
							codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenDisplaySetting", "Zen.Application.Documents.ActiveDocument.DisplaySetting", string.Empty, settingItem, settingVariable, otherFileName);
							break;
					}
					break;

				case "ImageAnalysisSetting":
					// Actions on image analysis settings are recorded only as a comment line.
					codelines = "# No code generated for " + settingType.Name + " action '" + action.ActionName + "'";
					break;

				case "InteractiveMeasureProgram":
					codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenMeasurementSequenceSetting", "Zen.Measurement.MeasurementSequenceSettings.ActiveMeasurementSequenceSetting", "Zen.Measurement.MeasurementSequenceSettings", settingItem, settingVariable, otherFileName);
					break;

				case "FeatureSelectionDocument":
					codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenFeatureSet", "Zen.Measurement.FeatureSets.ActiveFeatureSet", "Zen.Measurement.FeatureSets", settingItem, settingVariable, otherFileName);
					break;

				case "FeatureSubsetDocument":
					codelines = this.GenerateDetailSettingsExecutionCodelines(action.ActionName, "ZenFeatureSubset", "Zen.Measurement.FeatureSubsets.ActiveFeatureSubset", "Zen.Measurement.FeatureSubsets", settingItem, settingVariable, otherFileName);
					break;

				default:
					break;
			}

			return codelines;
		}

		/// <summary>
		/// Shared template for setting actions. settingClassName is the script class to construct,
		/// activeSettingName is the expression that save, rename and delete act on, and
		/// settingCollectionName receives Add calls. For example, HardwareExperiment with Save
		/// writes "&lt;active experiment&gt;.Save()". document.FileInfo is read without a null
		/// check, so it must be set.
		/// </summary>
		private string GenerateDetailSettingsExecutionCodelines(string actionName, string settingClassName, string activeSettingName, string settingCollectionName, Document.DocumentBase document, string variableName, string otherFileName)
		{
			string fileName = document.FileInfo.FullName.Replace("\\", "\\\\");
			string codelines = string.Empty;

			switch (actionName)
			{
				// Export writes to OtherFileName when one was recorded, and otherwise to the
				// setting's own file.
				case "Export":
					if (!string.IsNullOrEmpty(otherFileName))
					{
						codelines = activeSettingName + ".SaveAs(\"" + otherFileName + "\")";
						break;
					}

					codelines = activeSettingName + ".SaveAs(\"" + fileName + "\")";
					break;

				// Import builds a fresh object, loads it from OtherFileName or the own path, and
				// adds it to the collection. A variable is created only when the caller did not
				// pass one.
				case "Import":
					if (string.IsNullOrEmpty(variableName))
					{
						variableName = this.GetNewVariableName(document.Name, document.DocumentType, document);
					}

					if (!string.IsNullOrEmpty(otherFileName))
					{
						codelines = variableName + " = " + settingClassName + "()" + Environment.NewLine + variableName + ".Load(\"" + otherFileName + "\")" + Environment.NewLine + settingCollectionName + ".Add(" + variableName + ")";
						break;
					}

					codelines = variableName + " = " + settingClassName + "()" + Environment.NewLine + variableName + ".Load(\"" + fileName + "\")" + Environment.NewLine + settingCollectionName + ".Add(" + variableName + ")";
					break;

				case "Delete":
					codelines = activeSettingName + ".Delete()";
					break;

				case "Rename":
					codelines = activeSettingName + ".Rename(\"" + fileName + "\")";
					break;

				case "SaveAs":
					codelines = activeSettingName + ".SaveAs(\"" + fileName + "\")";
					break;

				case "Save":
					codelines = activeSettingName + ".Save()";
					break;

				// New creates the object and saves it to the setting's path before adding it to
				// the collection.
				case "New":
					if (string.IsNullOrEmpty(variableName))
					{
						variableName = this.GetNewVariableName(document.Name, document.DocumentType, document);
					}

					codelines = variableName + " = " + settingClassName + "()" + Environment.NewLine + variableName + ".SaveAs(\"" + fileName + "\")" + Environment.NewLine + settingCollectionName + ".Add(" + variableName + ")";
					break;

				// ItemChanged reloads the setting from its file and makes it the active one
				// through an assignment rather than a method call.
				case "ItemChanged":
					if (string.IsNullOrEmpty(variableName))
					{
						variableName = this.GetNewVariableName(document.Name, document.DocumentType, document);
					}

					codelines = variableName + " = " + settingClassName + "()" + Environment.NewLine + variableName + ".Load(\"" + fileName + "\")" + Environment.NewLine + activeSettingName + " = " + variableName;
					break;

				default:
					break;
			}

			return codelines;
		}

		private string GenerateFileCommandCodelines(RecordedAction action)
		{
			string codelines = string.Empty;

			switch (action.ActionName)
			{
				case "FileOpen":
					// The sender holds every selected path. Each path adds its own Load and Add
					// lines, with the interactive flag set to True.
					string[] fileNames = action.Sender as string[];
					foreach (string newFileName in fileNames)
					{
						if (codelines == string.Empty)
						{
							codelines = this.GenerateFileOpenSaveCommands(newFileName, ", True", true);
						}
						else
						{
							codelines = codelines + this.GenerateFileOpenSaveCommands(newFileName, ", True", true);
						}
					}
					break;

				case "RecentFileOpen":
					if (action.Sender != null)
					{
						// Reopening from the recent list is recorded as non-interactive, and only
						// when a path is present.
						codelines = this.GenerateFileOpenSaveCommands(action.Sender.ToString(), ", False", true);
					}
					break;

				case "FileSave":
					codelines = this.GenerateFileOpenSaveCommands(action.Sender.ToString(), ", False", false);
					break;

				case "FileSaveAs":
					// OldFileName is required, because it is read without a null check.
					// Compression quality is optional, and the mode defaults to Compressed when no
					// parameter gives one.
					var oldFileNameParameter = action.Parameters.SingleOrDefault(j => j.First == "OldFileName");
					string oldFileName = (string)oldFileNameParameter.Second;
					var compressionQualityParameter = action.Parameters.SingleOrDefault(j => j.First == "CompressionQuality");
					int? compressionQuality = null;
					if (compressionQualityParameter != null)
					{
						compressionQuality = (int)compressionQualityParameter.Second;
					}

					var compressionModeParameter = action.Parameters.SingleOrDefault(j => j.First == "CompressionMode");
					ZenSaveCompressionMode compressionMode = ZenSaveCompressionMode.Compressed;
					if (compressionModeParameter != null)
					{
						compressionMode = (ZenSaveCompressionMode)compressionModeParameter.Second;
					}

					codelines = this.GenerateFileOpenSaveCommands(action.Sender.ToString(), ", True", false, oldFileName, compressionQuality, compressionMode);
					break;

				case "FileSaveAsEx":
					var documentTypeParameter = action.Parameters.SingleOrDefault(j => j.First == "DocumentType");
					// The document type arrives as a string parameter and decides both the
					// variable prefix and the Load method name.
					string documentType = (string)documentTypeParameter.Second;
					oldFileNameParameter = action.Parameters.SingleOrDefault(j => j.First == "OldFileName");
					oldFileName = (string)oldFileNameParameter.Second;
					codelines = this.GenerateFileOpenSaveCommandsEx(documentType, oldFileName, action.Sender.ToString(), ", True", false);
					break;

				case "FileSaveAll":
					codelines = "Zen.Application.Documents.SaveAll()";
					break;

				case "FileClose":
					codelines = this.GenerateFileCloseCommands(action);
					break;

				case "FileCloseAll":
					// The option replaces the interactive default with False and marks the line
					// with a comment.
					if (Options.Instance.GetValue("OverwriteInteractiveRecordingFlag", false))
					{
						codelines = "Zen.Application.Documents.RemoveAll(False) #interactive flag overwritten";
					}
					else
					{
						codelines = "Zen.Application.Documents.RemoveAll()";
					}

					this.RemoveItemsFromDictionary(string.Empty);
					break;

				case "ZenPrintPreviewWindow":
					codelines = "Zen.Application.ShowWindow(\"" + action.ActionName + "\")";
					break;

				case "NewDocument":
					codelines = "Zen.Application.ShowWindow(\"" + action.ActionName + "\")";
					break;

				default:
					codelines = "# No code generated for file command: " + action.ActionName;
					break;
			}

			return codelines;
		}

		/// <summary>
		/// Finds the variable by the closed document's name first and then by OldFileName. If
		/// neither is registered, the script closes the active document instead. Only entries
		/// matching the closed name are unregistered afterwards.
		/// </summary>
		private string GenerateFileCloseCommands(RecordedAction action)
		{
			string codelines = string.Empty;

			string closedDocumentName = action.Sender as string;
			string documentVariable = this.CheckDocumentVariableName(closedDocumentName);
			if (documentVariable == null)
			{
				var oldFileNameParameter = action.Parameters.SingleOrDefault(j => j.First == "OldFileName");
				documentVariable = this.CheckDocumentVariableName((string)oldFileNameParameter.Second);
			}

			if (documentVariable != null)
			{
				if (Options.Instance.GetValue("OverwriteInteractiveRecordingFlag", false))
				{
					codelines = "Zen.Application.Documents.Remove(" + documentVariable + ", False)";
				}
				else
				{
					codelines = "Zen.Application.Documents.Remove(" + documentVariable + ")";
				}
			}
			else
			{
				codelines = "Zen.Application.Documents.ActiveDocument.Close()";
			}

			this.RemoveItemsFromDictionary(closedDocumentName);

			return codelines;
		}

		/// <summary>
		/// Resolves the document by file name, then falls back to the current document, and finally
		/// to a document created from the file type when the file exists. It then writes Load and
		/// Add lines for an open, or a Save line for a save.
		/// </summary>
		private string GenerateFileOpenSaveCommands(string newFileName, string interactiveMode, bool isFileOpen, string oldFileName = "", int? compressionQuality = null, ZenSaveCompressionMode compressionMode = ZenSaveCompressionMode.Compressed)
		{
			string comment = string.Empty;

			// overwriting the interactive flag also adds a comment
			if (Options.Instance.GetValue("OverwriteInteractiveRecordingFlag", false))
			{
				// The override replaces whatever interactive flag the caller passed, for both
				// opening and saving.
				interactiveMode = ", False";
				comment = " #interactive flag overwritten";
			}

			string fileToOpen = newFileName.Replace("\\", "\\\\");
			string documentType = string.Empty;
			string codelines = string.Empty;
			string documentVariable = string.Empty;

			// try to get the actual document from the document container 
			DocumentBase document = DocumentContainerArea.Instance.TryFindItemByFileName(newFileName);
			if (document == null)
			{
				// get main document
				document = DocumentContainerArea.Instance.CurrentDocument;
			}

			if (document == null && File.Exists(newFileName))
			{
				// create temporary document with the help of the correct document type
				document = DocumentBase.CreateDocumentInstanceForFileType(newFileName);
				document.Name = Path.GetFileName(newFileName);
			}

			if (document == null)
			{
				return "# Could not record action for document " + newFileName;
			}

			// The object lookup comes first. The old file name is tried next so that a Save As
			// keeps the variable of the document being renamed.
			documentVariable = this.CheckDocumentVariableName(document);
			if (string.IsNullOrEmpty(documentVariable) && !string.IsNullOrEmpty(oldFileName))
			{
				documentVariable = this.CheckDocumentVariableName(oldFileName);
			}

			if (string.IsNullOrEmpty(documentVariable))
			{
				documentVariable = this.GetNewVariableName(document.Name, document.DocumentType, document);
				// On a save this lookup line precedes the Save line. On an open it is replaced,
				// because the Load line assigns the variable itself.
				codelines = documentVariable + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
			}

			// Chooses the name of the generated Load method: image documents use LoadImage, table
			// documents LoadTable, and everything else LoadDocument.
			if (document is ImageDocument)
			{
				documentType = "Image";
			}
			else if (document is TableDocument)
			{
				documentType = "Table";
			}
			else
			{
				documentType = "Document";
			}

			if (isFileOpen)
			{
				// For example, opening C:\d\a.tif interactively gives "<var> =
				// ...LoadImage("C:\\d\\a.tif", True)" followed by a line that adds <var> to the
				// documents.
				codelines = documentVariable + " = Zen.Application.Load" + documentType + "(\"" + fileToOpen + '"' + interactiveMode + ")" + comment + Environment.NewLine;
				codelines = codelines + "Zen.Application.Documents.Add(" + documentVariable + ")" + Environment.NewLine;
			}
			else
			{
				if (!compressionQuality.HasValue)
				{
					codelines = codelines + "Zen.Application.Save(" + documentVariable + ", \"" + fileToOpen + '"' + interactiveMode + ")" + comment + Environment.NewLine;
				}
				else
				{
					// When a compression quality was recorded, the quality and the mode replace
					// the interactive argument, and no override comment is added.
					codelines = codelines + "Zen.Application.Save(" + documentVariable + ", \"" + fileToOpen + '"' + ", " + compressionQuality.ToString() + ", ZenSaveCompressionMode." + compressionMode.ToString() + ")" + Environment.NewLine;
				}
			}

			return codelines;
		}

		/// <summary>
		/// Variant for saves that name an explicit document type. The variable is looked up by the
		/// old name, then by the new file name without its folder, and is created from the old name
		/// when neither is found.
		/// </summary>
		private string GenerateFileOpenSaveCommandsEx(string documentType, string oldFileName, string newFileName, string interactiveMode, bool isFileOpen)
		{
			string comment = string.Empty;

			// overwriting the interactive flag also adds a comment
			if (Options.Instance.GetValue("OverwriteInteractiveRecordingFlag", false))
			{
				interactiveMode = ", False";
				comment = " #interactive flag overwritten";
			}

			string fileToOpen = newFileName.Replace("\\", "\\\\");
			string codelines = string.Empty;
			string documentVariable = string.Empty;

			documentVariable = this.CheckDocumentVariableName(oldFileName);
			if (string.IsNullOrEmpty(documentVariable))
			{
				documentVariable = this.CheckDocumentVariableName(Path.GetFileName(newFileName));
			}

			if (string.IsNullOrEmpty(documentVariable))
			{
				documentVariable = this.GetNewVariableName(oldFileName, documentType);
				codelines = documentVariable + " = Zen.Application.Documents.GetByName(\"" + oldFileName + "\")" + Environment.NewLine;
			}

			// A DataTable type maps to the LoadTable method name.
			if (documentType.Equals("DataTable"))
			{
				documentType = "Table";
			}

			if (isFileOpen)
			{
				codelines = documentVariable + " = Zen.Application.Load" + documentType + "(\"" + fileToOpen + '"' + interactiveMode + ")" + comment + Environment.NewLine;
				codelines = codelines + "Zen.Application.Documents.Add(" + documentVariable + ")" + Environment.NewLine;
			}
			else
			{
				codelines = codelines + "Zen.Application.Save(" + documentVariable + ", \"" + fileToOpen + '"' + interactiveMode + ")" + comment + Environment.NewLine;
			}

			return codelines;
		}

		private string GenerateExperimentExecutionCodelines(RecordedAction action, HardwareExperiment experiment)
		{
			string codelines = string.Empty;

			// Any lookup line comes first in the output; every case except Panorama and the
			// unimplemented ones keeps it by appending to codelines.
			string experimentVariable = this.CheckDocumentVariableName(experiment);
			if (string.IsNullOrEmpty(experimentVariable))
			{
				experimentVariable = this.GetNewVariableName(experiment.Name, experiment.DocumentType, experiment);
				codelines = experimentVariable + " = Zen.Acquisition.Experiments.GetByName(\"" + experiment.Name + "\")" + Environment.NewLine;
			}

			string filename = experiment.FileName.Replace("\\", "\\\\");
			// Acquisition results go into a variable named "output" followed by the experiment
			// variable, so each experiment has its own result name.
			string returnAction = "output" + experimentVariable;

			switch (action.ActionName)
			{
				case "PanoramaExperiment":
					// Panorama replaces the lookup line with a comment and unregisters the
					// experiment, so a later action on it writes the lookup again.
					codelines = "# 'Panorama' experiments are not recordable";
					this.RemoveItemsFromDictionary(experiment.Name);
					break;

				case "StartInteractiveOrStandardExperiment":
					codelines = codelines + returnAction + " = Zen.Acquisition.Execute(" + experimentVariable + ")" + Environment.NewLine;
					codelines = codelines + "Zen.Application.Documents.Add(" + returnAction + ")";
					break;

				case "Start":
					codelines = codelines + returnAction + " = Zen.Acquisition.Execute(" + experimentVariable + ")" + Environment.NewLine;
					codelines = codelines + "Zen.Application.Documents.Add(" + returnAction + ")";
					break;

				case "StartSnap":
					// The snap document is taken from the SnapDocument parameter; when that is
					// null, the recorded name is matched against the current document.
					var snapDocumentNameParameter = action.Parameters.SingleOrDefault(i => i.First == "SnapDocumentName");
					string documentName = (string)snapDocumentNameParameter.Second;

					var snapDocumentParameter = action.Parameters.SingleOrDefault(i => i.First == "SnapDocument");
					DocumentBase snapDocument = snapDocumentParameter.Second as DocumentBase;
					if (snapDocument == null)
					{
						if (documentName == DocumentContainerArea.Instance.CurrentDocument.Name)
						{
							snapDocument = DocumentContainerArea.Instance.CurrentDocument;
						}
						else
						{
							// A new ImageDocument carrying only the recorded name is created so
							// that a variable can be registered under that name.
							snapDocument = new ImageDocument();
							snapDocument.Name = documentName;
						}
					}

					string resultVariable = this.CheckDocumentVariableName(snapDocument);
					if (string.IsNullOrEmpty(resultVariable))
					{
						resultVariable = this.GetNewVariableName(snapDocument.Name, snapDocument.DocumentType, snapDocument);
					}

					// add image to document container so it can be referenced later in the script
					codelines = codelines + resultVariable + " = Zen.Acquisition.AcquireImage(" + experimentVariable + ")" + Environment.NewLine;
					codelines = codelines + "Zen.Application.Documents.Add(" + resultVariable + ")";
					break;

				case "StartContinuous":
					codelines = codelines + "Zen.Acquisition.StartContinuous(" + experimentVariable + ")";
					break;

				case "StopContinuous":
					codelines = codelines + "Zen.Acquisition.StopContinuous(" + experimentVariable + ")";
					break;

				case "StartLive":
					codelines = codelines + "Zen.Acquisition.StartLive(" + experimentVariable + ")";
					break;

				case "StopLive":
					codelines = codelines + "Zen.Acquisition.StopLive(" + experimentVariable + ")";
					break;

				case "StartAutoExposure":
					codelines = codelines + "Zen.Acquisition.AutoExposure(" + experimentVariable + ")";
					break;

				case "StartAutoFocus":
					// not all hardware has the autofocus chip
					codelines = codelines + "Zen.Acquisition.FindAutofocus(" + experimentVariable + ")";
					break;

				case "StopAutoFocus":
					codelines = "# Not implemented: " + action.ActionName;
					break;

				case "StopAutoExposure":
					codelines = "# Not implemented: " + action.ActionName;
					break;

				default:
					codelines = "# Not implemented: " + action.ActionName;
					break;
			}

			return codelines;
		}

		/// <summary>
		/// Splits function properties into input and output documents. Entries whose value is not a
		/// document are kept as nulls so that positions still line up, and each of these clears the
		/// matching validity flag.
		/// </summary>
		private void CollectImages(IList<IFunctionProperty> functionProperties, out List<DocumentBase> inputDocuments, out List<DocumentBase> outputDocuments, out bool hasValidInputImage, out bool hasValidOutputImage)
		{
			inputDocuments = new List<DocumentBase>();
			outputDocuments = new List<DocumentBase>();
			hasValidInputImage = true;
			hasValidOutputImage = true;
			DocumentBase document = null;

			foreach (IFunctionProperty property in functionProperties)
			{
				if (property.Category == FunctionPropertyCategories.PrimaryInputImage ||
					property.Category == FunctionPropertyCategories.PrimaryInputImage)
				{
					document = property.Value as DocumentBase;
					inputDocuments.Add(document);
					if (document == null)
					{
						hasValidInputImage = false;
					}
				}
				else if (property.Category == FunctionPropertyCategories.PrimaryOutputImage ||
					property.Category == FunctionPropertyCategories.PrimaryOutputImage)
				{
					document = property.Value as DocumentBase;
					outputDocuments.Add(document);
					if (document == null)
					{
						hasValidOutputImage = false;
					}
				}
			}
		}

		/// <summary>
		/// Turns a processing function call into a script call. The function's script name comes
		/// from functionDictionary, or else from its key with the spaces removed, so a key such as
		/// "Gauss Filter" would become GaussFilter. The script method is then found by reflection,
		/// and the arguments come from either a per-channel setting object or a plain argument
		/// list.
		/// </summary>
		private string GenerateProcessingFunctionCodelines(RecordedAction action)
		{
			string codelines = string.Empty;
			string parameterssAndInputs = string.Empty;
			string processingSetting = string.Empty;
			string functionName = string.Empty;

			if (action.Sender is FunctionBase)
			{
				var functionBase = action.Sender as FunctionBase;
				functionName = string.Empty;
				functionDictionary.TryGetValue(functionBase.Key, out functionName);
				if (string.IsNullOrEmpty(functionName))
				{
					functionName = functionBase.Key.Replace(" ", string.Empty);
				}

				var persistableFunction = new PersistableFunction(functionBase);
				// Properties whose metadata hides both input and output are left out before
				// documents are collected.
				var functionProperties = persistableFunction.FunctionProperties.Where(fp => fp.Metadata.ShowAll != (ShowAllMode.NoInput | ShowAllMode.NoOutput)).ToList();

				List<DocumentBase> inputDocuments;
				List<DocumentBase> outputDocuments;
				bool hasValidInputImage;
				bool hasValidOutputImage;
				this.CollectImages(functionProperties, out inputDocuments, out outputDocuments, out hasValidInputImage, out hasValidOutputImage);

				// A missing input ends recording except for shading correction. The output check
				// runs only when every input is valid.
				if (!hasValidInputImage)
				{
					if (functionName.ToLower() != "shadingcorrection")
					{
						return "# Could not record function: " + functionName + ". No input has been selected";
					}
				}
				else if (!hasValidOutputImage)
				{
					return "# Could not record function: " + functionName + ". No output has been selected";
				}

				// IsMultiChannel decides between the setting-object path and the plain-argument
				// path; it is unboxed directly, so it must be present.
				var channelProcessing = action.Parameters.SingleOrDefault(i => i.First == "IsMultiChannel");
				bool channelProcessingMode = (bool)channelProcessing.Second;

				var newDocumentProperty = action.Parameters.SingleOrDefault(i => i.First == "CreateNewDocument");
				bool newDocumentMode = (bool)newDocumentProperty.Second;

				bool hasImageProperty = false;
				object[] functionDetails = this.GetFunctionDetails(functionName);

				// functionDetails: 0 returns ProcessingSetting classname (section); 1 method name; 2 method reflection info
				if (functionDetails != null && functionDetails.Length > 2)
				{
					int inputParametersCount = 0;
					var method = functionDetails[2] as MethodInfo;
					if (method != null)
					{
						// The per-channel path is taken only when the function is in multi-channel
						// mode and a setting class exists to hold the channel values.
						if (channelProcessingMode && !string.IsNullOrEmpty(functionDetails[1].ToString()))
						{
							// get parameters for settings via xml element
							// create dictionary with key (function property name) and value
							// get channel specific values
							var xElement = new XElement("FunctionElements");
							var xStorage = new XStorage(xElement);
							persistableFunction.SaveToXml(xStorage);
							IDictionary<string, string[]> arrayDictionary = this.GetMultiChannelParameters(xElement);
							IDictionary<string, string> valuesDictionary = this.GetSimpleParameters(xElement);

							// The setting variable is keyed by "processingSetting" plus the
							// function name, so repeated calls to the same function reuse one
							// setting object.
							processingSetting = this.CheckDocumentVariableName("processingSetting" + functionName);
							if (string.IsNullOrEmpty(processingSetting))
							{
								processingSetting = this.GetNewVariableName("processingSetting" + functionName, "ProcessingSetting", string.Empty);
								codelines = codelines + processingSetting + " = ProcessingSettings." + functionDetails[1].ToString() + "()" + Environment.NewLine;
							}

							// Collects the indexes of channels in ProcessChannel mode between
							// pipes. Modes [ProcessChannel, X, ProcessChannel] give "|0|2|", which
							// the per-channel loop below tests with "|i|" so that index 1 cannot
							// match inside 12.
							string channelModeString = "|";
							FunctionPropertyMetadata channelProcessProperty;
							bool channelMode = functionBase.Metadata.TryGetValue("ChannelProcessingMode", out channelProcessProperty);
							if (channelMode && channelProcessProperty.Visibility == Visibility.Visible)
							{
								arrayDictionary.TryGetValue("channelprocessingmode", out string[] channelValues);
								if (channelValues != null)
								{
									for (int i = 0; i < channelValues.Length; i++)
									{
										string channelValue = channelValues[i];
										codelines = codelines + processingSetting + ".Channels[" + i.ToString() + "].ChannelProcessingMode = ZenChannelProcessingMode." + channelValue + Environment.NewLine;
										channelModeString += channelValue == "ProcessChannel" ? i.ToString() + "|" : string.Empty;
									}
								}
							}

							ParameterInfo[] parameterInfos = method.GetParameters();
							foreach (ParameterInfo parameterInfo in parameterInfos)
							{
								// Image parameters are only counted, and a bool named interactive
								// is remembered so that the flag can be appended later.
								if (parameterInfo.ParameterType != typeof(ZenImage))
								{
									if (parameterInfo.ParameterType == typeof(bool) && parameterInfo.Name == "interactive")
									{
										hasImageProperty = true;
									}
									else
									{
										// Metadata keys are parameter names with a capital first
										// letter: sigma is looked up as Sigma. Only browsable
										// properties are written.
										functionBase.Metadata.TryGetValue(char.ToUpper(parameterInfo.Name[0]) + parameterInfo.Name.Substring(1), out channelProcessProperty);
										if (channelProcessProperty != null && channelProcessProperty.Visibility == Visibility.Visible)
										{
											// A single value, when present, is written as one
											// attribute on the setting; otherwise the per-channel
											// array is used.
											valuesDictionary.TryGetValue(parameterInfo.Name.ToLowerInvariant(), out string propertyValue);
											if (propertyValue != null)
											{
												if (parameterInfo.ParameterType == typeof(double))
												{
													propertyValue = this.ValueConverter(propertyValue);
												}
												else if (parameterInfo.ParameterType == typeof(string))
												{
													propertyValue = "\"" + propertyValue + "\"";
												}
												else if (parameterInfo.ParameterType == typeof(bool) && !string.IsNullOrEmpty(propertyValue))
												{
													// Capitalizes the first letter so that true becomes
													// Python's True.
													propertyValue = char.ToUpper(propertyValue[0]) + propertyValue.Substring(1);
												}

												if (parameterInfo.ParameterType.IsEnum)
												{
													if (propertyValue.Contains(","))
													{
														// Combined flag values are written with Python's
														// bitwise or: "Red, Green" for an enum type named
														// Mode becomes Mode.Red|Mode.Green.
														propertyValue = parameterInfo.ParameterType.Name + "." + propertyValue.Replace(", ", "|" + parameterInfo.ParameterType.Name + ".");
													}
													else
													{
														propertyValue = parameterInfo.ParameterType.Name + "." + propertyValue;
													}
												}

												codelines = codelines + processingSetting + "." + char.ToUpper(parameterInfo.Name[0]) + parameterInfo.Name.Substring(1) + " = " + propertyValue + Environment.NewLine;
											}
											else
											{
												arrayDictionary.TryGetValue(parameterInfo.Name.ToLowerInvariant(), out string[] values);

												if (values != null)
												{
													// Lines are written only for channels marked
													// ProcessChannel. If ChannelProcessingMode is not
													// browsable, the set stays "|" and no per-channel
													// lines are written.
													for (int i = 0; i < values.Length; i++)
													{
														if (channelModeString.Contains("|" + i.ToString() + "|"))
														{
															string valueString = values[i];
															if (parameterInfo.ParameterType == typeof(double))
															{
																valueString = this.ValueConverter(valueString);
															}
															else if (parameterInfo.ParameterType == typeof(string))
															{
																valueString = "\"" + valueString + "\"";
															}
															else if (parameterInfo.ParameterType == typeof(bool) && !string.IsNullOrEmpty(valueString))
															{
																valueString = char.ToUpper(valueString[0]) + valueString.Substring(1);
															}
															else if (parameterInfo.ParameterType.IsEnum)
															{
																if (valueString.Contains(","))
																{
																	valueString = parameterInfo.ParameterType.Name + "." + valueString.Replace(", ", "|" + parameterInfo.ParameterType.Name + ".");
																}
																else
																{
																	valueString = parameterInfo.ParameterType.Name + "." + valueString;
																}
															}

															codelines = codelines + processingSetting + ".Channels[" + i.ToString() + "]." + char.ToUpper(parameterInfo.Name[0]) + parameterInfo.Name.Substring(1) + " = " + valueString + Environment.NewLine;
														}
													}
												}
											}
										}
									}
								}
								else
								{
									inputParametersCount++;
								}
							}

							// In this path the setting object is the only non-image argument
							// passed to the call.
							parameterssAndInputs = processingSetting;
						}
						else
						{
							// get parameters other methods as the generic ApplyFunction
							var properties = functionProperties.ToDictionary(p => p.Name.ToLowerInvariant(), p => p);
							ParameterInfo[] parameterInfos = method.GetParameters();
							foreach (ParameterInfo parameterInfo in parameterInfos)
							{
								if (parameterInfo.ParameterType != typeof(ZenImage))
								{
									if (parameterInfo.ParameterType == typeof(bool) && parameterInfo.Name == "interactive")
									{
										hasImageProperty = true;
									}
									else
									{
										object parameterValue;
										if (properties.TryGetValue(parameterInfo.Name.ToLowerInvariant(), out IFunctionProperty property))
										{
											parameterValue = property.Value;
										}
										else
										{
											// Parameters that have no matching property take the
											// default value declared on the method.
											parameterValue = parameterInfo.DefaultValue;
										}

										if (parameterInfo.ParameterType == typeof(double))
										{
											// Doubles are formatted invariantly with 2 as the
											// formatter's second argument, so the script always
											// uses a dot as the decimal separator.
											parameterValue = PropertyConverter.GetInvariantStringFromDouble(Convert.ToDouble(parameterValue), 2);
										}

										string parameterValueString = Convert.ToString(parameterValue, CultureInfo.InvariantCulture);
										if (parameterInfo.ParameterType.IsEnum)
										{
											if (parameterValueString.Contains(","))
											{
												// Combined flags such as "A, B" become T.A|T.B, with
												// T the enum's type name.
												parameterValueString = parameterValueString.Replace(", ", "|" + parameterInfo.ParameterType.Name + ".");
												parameterValueString = parameterInfo.ParameterType.Name + "." + parameterValueString;
											}
											else
											{
												parameterValueString = parameterInfo.ParameterType.Name + "." + parameterValue;
											}
										}

										// Strings are quoted, and empty values are left out of the
										// argument list altogether.
										if (parameterInfo.ParameterType == typeof(string) && !string.IsNullOrEmpty(parameterValueString))
										{
											parameterValueString = "\"" + parameterValueString + "\"";
										}
										else if (parameterInfo.ParameterType == typeof(bool) && !string.IsNullOrEmpty(parameterValueString))
										{
											parameterValueString = char.ToUpper(parameterValueString[0]) + parameterValueString.Substring(1);
										}

										if (!string.IsNullOrEmpty(parameterValueString))
										{
											parameterssAndInputs += parameterssAndInputs == string.Empty ? string.Empty : ", ";
											parameterssAndInputs = parameterssAndInputs + parameterValueString;
										}
									}
								}
								else
								{
									inputParametersCount++;
								}
							}
						}
					}

					string inputDocument = string.Empty;
					string returnDocument = string.Empty;

					// create import variables for functions inputs
					foreach (DocumentBase document in inputDocuments)
					{
						string tempDocument = string.Empty;
						if (document != null)
						{
							tempDocument = this.CheckDocumentVariableName(document);
							if (string.IsNullOrEmpty(tempDocument))
							{
								tempDocument = this.GetNewVariableName(document.Name, document.DocumentType, document);
								codelines = codelines + tempDocument + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
							}
						}
						else if (document == null && inputParametersCount > 1)
						{
							tempDocument = "None";
						}

						if (!string.IsNullOrEmpty(tempDocument))
						{
							inputDocument = inputDocument + (inputDocument == string.Empty ? string.Empty : ", ");
							inputDocument = inputDocument + tempDocument;
						}
					}

					// Adds the separator between the image arguments and the other arguments when
					// both are present.
					if (!string.IsNullOrEmpty(parameterssAndInputs))
					{
						inputDocument = inputDocument + (inputDocument == string.Empty ? string.Empty : ", ");
					}

					if (hasImageProperty)
					{
						// The interactive argument always comes last; the override option forces
						// it to False.
						if (Options.Instance.GetValue("OverwriteInteractiveRecordingFlag", false))
						{
							parameterssAndInputs = parameterssAndInputs + ", False";
						}
						else
						{
							parameterssAndInputs = parameterssAndInputs + ", True";
						}
					}

					// With no outputs the call stands alone. One output is assigned to a new
					// variable and added to the documents. Several outputs are unpacked from a
					// tuple variable.
					if (outputDocuments.Count == 0)
					{
						codelines = codelines + functionDetails[0].ToString() + functionName + "(" + inputDocument + parameterssAndInputs + ")" + Environment.NewLine;
					}
					else if (outputDocuments.Count == 1)
					{
						returnDocument = this.GetNewVariableName(outputDocuments[0].Name, outputDocuments[0].DocumentType, outputDocuments[0]);
						codelines = codelines + returnDocument + " = " + functionDetails[0].ToString() + functionName + "(" + inputDocument + parameterssAndInputs + ")" + Environment.NewLine;
						codelines = codelines + "Zen.Application.Documents.Add(" + returnDocument + ")";
					}
					else
					{
						// With two outputs and imagesIndex 1, for example, the script gets
						// outputImages1 = call(...), then var = outputImages1[0] and var2 =
						// outputImages1[1], each added to the documents, and imagesIndex becomes
						// 2.
						codelines = codelines + "outputImages" + this.imagesIndex.ToString() + " = " + functionDetails[0].ToString() + functionName + "(" + inputDocument + parameterssAndInputs + ")";
						int index = 0;
						foreach (DocumentBase document in outputDocuments)
						{
							returnDocument = this.GetNewVariableName(document.Name, document.DocumentType, document);
							codelines = codelines + Environment.NewLine;
							codelines = codelines + returnDocument + " = outputImages" + this.imagesIndex.ToString() + "[" + index + "]" + Environment.NewLine;
							codelines = codelines + "Zen.Application.Documents.Add(" + returnDocument + ")";
							index++;
						}

						this.imagesIndex++;
					}
				}
				else
				{
					// functionDetails is null = there is no method for the function!
					// handle Processing.Transform.CopyAnnotations(datasetIn, graphicsIn, datasetOut, graphicsOut) - used in CopyAnnotations(output, ind1, ind2, showIo)
					// as it is an extended function of Zen Python
					if (functionName.ToLower() == "copyannotations")
					{
						string graphicsIn = string.Empty;
						string graphicsOut = string.Empty;
						string datasetIn = string.Empty;
						string datasetOut = string.Empty;
						if (inputDocuments.Count == 1)
						{
							datasetIn = this.CheckDocumentVariableName(inputDocuments[0]);
							if (string.IsNullOrEmpty(datasetIn))
							{
								datasetIn = this.GetNewVariableName(inputDocuments[0].Name, inputDocuments[0].DocumentType, inputDocuments[0]);
								codelines = codelines + datasetIn + " = Zen.Application.Documents.GetByName(\"" + inputDocuments[0].Name + "\")" + Environment.NewLine;
							}

							graphicsIn = datasetIn;
						}
						else
						{
							graphicsIn = "None";
						}

						if (outputDocuments.Count == 1)
						{
							datasetOut = this.CheckDocumentVariableName(outputDocuments[0]);
							if (string.IsNullOrEmpty(datasetOut))
							{
								datasetOut = this.GetNewVariableName(outputDocuments[0].Name, outputDocuments[0].DocumentType, outputDocuments[0]);
								codelines = codelines + datasetOut + " = Zen.Application.Documents.GetByName(\"" + outputDocuments[0].Name + "\")" + Environment.NewLine;
							}

							graphicsOut = datasetOut;
						}
						else
						{
							graphicsOut = "None";
						}

						// this call is extended and not natively supported
						codelines = codelines + graphicsOut + ".Graphics.Merge(" + graphicsIn + ".Graphics.Clone())";
					}
					else
					{
						return "# Could not record function '" + functionName + "'. The function is not available in Simple Interface or has a different name.";
					}
				}
			}
			else
			{
				// A sender that is not a FunctionBase gives only a comment, naming the action.
				return "# Could not record function '" + action.ActionName + "'. The function is not available in Simple Interface";
			}

			return codelines;
		}

		/// <summary>
		/// Looks for the function among the methods of each ZenProcessing property's type and then
		/// one level deeper. A match on property P, or on P's nested property Q, gives the prefix
		/// "...Processing.P." or "...Processing.P.Q.", and the function name is appended at the
		/// call site. Returns null when nothing matches.
		/// </summary>
		private object[] GetFunctionDetails(string functionName)
		{
			string prefix = "Zen.Processing.";
			string propertyList = string.Empty;
			MethodInfo method = null;

			//  search for function, start in ZenProcessing class and its properties
			Type type = typeof(Zenlelio.Micro.Scripting.Core.ZenProcessing);
			if (type != null)
			{
				foreach (PropertyInfo info in type.GetProperties())
				{
					object[] parametersType = this.GetFunctionDetailsFromProperty(info, functionName);
					propertyList = parametersType[0] as string;
					method = parametersType[1] as MethodInfo;
					// A match directly on the top-level property's type is preferred over its
					// nested properties.
					if (method != null)
					{
						prefix = prefix + info.Name + ".";
						break;
					}

					foreach (PropertyInfo info2 in info.PropertyType.GetProperties())
					{
						parametersType = this.GetFunctionDetailsFromProperty(info2, functionName);
						propertyList = parametersType[0] as string;
						method = parametersType[1] as MethodInfo;
						if (method != null)
						{
							prefix = prefix + info.Name + "." + info2.Name + ".";
							break;
						}
					}

					// The prefix changes only when a nested match was found, so this stops the
					// outer loop as well.
					if (prefix != "Zen.Processing.")
					{
						break;
					}
				}
			}

			if (prefix != "Zen.Processing.")
			{
				return new object[] { prefix, propertyList, method };
			}

			return null;
		}

		/// <summary>
		/// Among overloads with the given name, one that takes a FunctionSetting-derived parameter
		/// supplies that parameter's type name as the setting class. Of the other overloads, the
		/// one with the most parameters becomes the method. With F(ZenImage, double, bool) and
		/// F(ZenImage, XSetting), the result is ["XSetting", the first F].
		/// </summary>
		private object[] GetFunctionDetailsFromProperty(PropertyInfo info, string functionName)
		{
			string parameterType = string.Empty; // this is the name of the section in python
			MethodInfo method = null;
			int paramCount = 0;

			MethodInfo[] methods = info.PropertyType.GetMethods();
			foreach (MethodInfo methodInfo in methods)
			{
				if (methodInfo.Name == functionName)
				{
					bool settingFound = false;
					ParameterInfo[] parameterInfos = methodInfo.GetParameters();
					foreach (ParameterInfo param in parameterInfos)
					{
						// The chain starts at the parameter's base type and goes at most ten
						// levels up, so a parameter typed exactly as FunctionSetting does not
						// count as a setting.
						Type inheritType = param.ParameterType.BaseType;
						for (int j = 0; j < 10; j++)
						{
							if (inheritType == typeof(Zenlelio.Micro.Scripting.ProcessingSettings.FunctionSetting))
							{
								parameterType = param.ParameterType.Name;
								settingFound = true;
								break;
							}
							else if (inheritType.BaseType == null)
							{
								break;
							}

							inheritType = inheritType.BaseType;
						}

						if (settingFound)
						{
							break;
						}
					}

					// Ties keep the earlier overload, because only a strictly larger parameter
					// count replaces the current choice.
					if (!settingFound && paramCount < parameterInfos.Length)
					{
						paramCount = parameterInfos.Length;
						method = methodInfo;
					}
				}
			}

			return new object[] { parameterType, method };
		}

		/// <summary>
		/// Reads the first public property called Name by reflection. A null item, or a type
		/// without such a property, gives an empty string.
		/// </summary>
		private string RetrieveNameFromObject(object item)
		{
			if (item == null)
			{
				return string.Empty;
			}

			Type type = item.GetType();
			PropertyInfo[] properties = type.GetProperties();
			foreach (PropertyInfo property in properties)
			{
				if (property.Name == "Name")
				{
					return (string)property.GetValue(item, null);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Makes sure both the document variable and a Views variable exist, writing lookup lines
		/// for the ones that are new. The Views entry is registered with type "&lt;var&gt;Views",
		/// so for image1 its key becomes image1views1, which the Contains check on "image1views"
		/// finds the next time.
		/// </summary>
		private string GetViewsCodeline(DocumentBase document, out string variableName)
		{
			variableName = this.CheckDocumentVariableName(document);
			string codelines = string.Empty;

			if (string.IsNullOrEmpty(variableName))
			{
				variableName = this.GetNewVariableName(document.Name, document.DocumentType, document);
				codelines = variableName + " = Zen.Application.Documents.GetByName(\"" + document.Name + "\")" + Environment.NewLine;
			}

			string documentViewsString = variableName;
			KeyValuePair<string, VariableHelper> documentViews = this.currentVariableNames.SingleOrDefault(i => i.Key.ToLower().Contains(documentViewsString + "views"));
			if (string.IsNullOrEmpty(documentViews.Key))
			{
				codelines = codelines + variableName + "Views = Zen.Application.DocumentViews.Find(" + variableName + ")" + Environment.NewLine;
				this.GetNewVariableName(variableName + "Views", variableName + "Views");
			}

			return codelines;
		}

		/// <summary>
		/// Goes backwards using ElementAt and removes entries by key, so removal never disturbs
		/// positions that have not been visited yet. Counters are reset only when the table ends up
		/// empty.
		/// </summary>
		private void RemoveItemsFromDictionary(string item)
		{
			for (int i = this.currentVariableNames.Count - 1; i >= 0; i--)
			{
				KeyValuePair<string, VariableHelper> pair = this.currentVariableNames.ElementAt(i);
				if (pair.Value.ItemName == item)
				{
					this.currentVariableNames.Remove(pair.Key);
				}
			}

			if (this.currentVariableNames.Count == 0)
			{
				this.variableIndexes.Clear();
			}
		}

		/// <summary>
		/// Maps each leaf child element, by lowercased name, to its text. Two children whose names
		/// differ only in case make ToDictionary throw.
		/// </summary>
		private IDictionary<string, string> GetSimpleParameters(XElement element)
		{
			var elementDictionary = element.Elements().Where(e => !e.HasElements).ToDictionary(e => e.Name.ToString().ToLowerInvariant(), e => e.Value);
			return elementDictionary;
		}

		/// <summary>
		/// Maps each child element that has children, by lowercased name, to its per-channel values
		/// ordered by index.
		/// </summary>
		private IDictionary<string, string[]> GetMultiChannelParameters(XElement element)
		{
			var elementDictionary = element.Elements()
					.Where(e =>
						e.HasElements)
					.ToDictionary(
						e => e.Name.ToString().ToLowerInvariant(),
						e => this.GetParameterArray(e));
			return elementDictionary;
		}

		/// <summary>
		/// Each child must contain an Index element and an element named like the parent; children
		/// lacking either are skipped. For example, a Sigma parent whose children hold (Index 1,
		/// Sigma 2.0) and (Index 0, Sigma 1.0) gives ["1.0", "2.0"]. Array positions follow sort
		/// order, not the index values, and an index that is not an integer makes int.Parse throw.
		/// </summary>
		private string[] GetParameterArray(XElement element0)
		{
			XName name = element0.Name;
			var array = element0.Elements()
				.Select((XElement element) => new { element1 = element, element1Index = element.Element("Index") })
				.Select(e => new { e.element1, e.element1Index, element1Value = e.element1.Element(name) })
				.Where(e => e.element1Index != null && e.element1Value != null)
				.Select(e => new { e.element1, indexValue = int.Parse(e.element1Index.Value), e.element1Value })
				.OrderBy(e => e.indexValue)
				.Select(e => e.element1Value.Value);

			return array.ToArray();
		}

		#endregion

		#region private event handling

		/// <summary>
		/// Runs on every status change, but resets state only when recording has stopped, so the
		/// next recording starts again at index 1 for every type and for outputImages.
		/// </summary>
		private void Recoder_RecordingStatusChanged(object sender, EventArgs e)
		{
			if (!this.recorder.IsRecording)
			{
				this.currentVariableNames.Clear();
				this.variableIndexes.Clear();
				this.imagesIndex = 1;
			}
		}

		#endregion

		/// <summary>
		/// Maps processing function keys to the script method names used in their place; a key
		/// missing here is used with its spaces removed.
		/// </summary>
		private static Dictionary<string, string> functionDictionary = new Dictionary<string, string>
		{
			{ "Add", "Addition"},
			{ "CreateSubsetKeepStructure", "CreateSubset"},
			{ "CreateSubsetImage", "CreateSubsetFlat"},
			{ "SubblockShadingCorrection", "ShadingCorrection"},
			{ "WhiteBalanceCorrection", "ColorTemperature"},
			{ "ImageImport", "ImportImage"},
			{ "MovieExport", "ExportMovie"},
			{ "SingleFileExport", "ExportSingleFile"},
			{ "OmeTiffExport", "ExportOmeTiff"},
			{ "FuseSubset2In", "FuseSubset"},
			{ "ImageGeneratorSimple", "CreateGrayScaleImage"},
			{ "Not", "Invert"}
		};
	}
}
