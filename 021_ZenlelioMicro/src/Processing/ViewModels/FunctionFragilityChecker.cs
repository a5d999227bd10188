/*
 * Warns when a named function may struggle with an image, using per-function C# boolean conditions
 * kept in an XML file under application data. The list is loaded lazily on first access and falls
 * back to an empty list when the file is missing or unreadable. Check either opens an editor that
 * updates and saves the list, or evaluates the condition. To evaluate, it compiles the function's
 * condition into a static method once, caches it on the entry, and invokes it with the image's
 * sizes and counts. The result is a warning text or null.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Xml.Serialization;

	using Zenlelio.Micro.Analyzing.Expression;
	using Zenlelio.Micro.Diagnostics;
	using CyriTix;

	public static class FunctionFragilityChecker
	{
		#region Static Fields

		/// <summary>
		/// Null until FunctionFragilities first loads it; afterwards it is the shared in-memory
		/// list that Check edits and saves.
		/// </summary>
		private static List<FunctionFragility> functionFragilities = null;
		private static readonly string DefaultWarningText = Localizer.Instance.GetString("FunctionFragilityChecker_DefaultWarning", "This function might have problems processing the selected image.");
		/// <summary>
		/// The #condition# placeholder is replaced with an entry's condition text, so a condition
		/// is a C# boolean expression over these parameter names, e.g. SizeX * SizeY &gt;
		/// 100000000.
		/// </summary>
		private static readonly string FunctionFragilityConditionAnalyzerCodeString = @"
    using System;

    public static class FunctionFragilityConditionAnalyzer
    {
        public static bool IsFragile(long Size, long TotalMemorySize, long SizeX, long SizeY, long SizeZ, long SizeC, long SizeT, long SizeR, long SizeS, long SizeI, long SizeB, long SizeM, long SizeH, long SizeV, long SubBlocksCount, long TilesCount, long ProcessorCount )
        {
            return (#condition#) ;
        }
    }
";
		private static readonly string FunctionFragilityListFilePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData), @"Resources\IpFunctionData\IpFunctionThresholds.xml");

		#endregion

		#region Static Properties

		internal static List<FunctionFragility> FunctionFragilities
		{
			get
			{
				// ReSharper disable once ConvertIfStatementToNullCoalescingExpression
				if (functionFragilities == null)
				{
					if (File.Exists(FunctionFragilityListFilePath))
					{
						try
						{
							using (Stream stream = File.OpenRead(FunctionFragilityListFilePath))
							{
								functionFragilities = (List<FunctionFragility>)XmlSerializer.Deserialize(stream);
							}
						}
						catch (Exception exception)
						{
							// A failed read is logged as a warning and an empty list is used in
							// memory; the next confirmed edit overwrites the file with that list.
							LocalEventLog.Instance.Add(LocalEventType.Warning, exception);
							functionFragilities = new List<FunctionFragility>();
						}
					}
					else
					{
						functionFragilities = new List<FunctionFragility>();
					}
				}

				return functionFragilities;
			}
		}

		private static XmlSerializer XmlSerializer
		{
			get
			{
				if (xmlSerializer == null)
				{
					xmlSerializer = new XmlSerializer(typeof(List<FunctionFragility>));
				}

				return xmlSerializer;
			}
		}

		private static ExpressionCompiler ExpressionCompiler
		{
			get
			{
				if (expressionCompiler == null)
				{
					expressionCompiler = new ExpressionCompiler();
				}

				return expressionCompiler;
			}
		}

		#endregion

		#region Static Fields

		private static ExpressionCompiler expressionCompiler;

		private static XmlSerializer xmlSerializer;

		#endregion

		#region Internal Methods

		internal static string Check(
			string functionName,
			ImageDocument imageDocument,
			bool showEditor)
		{
			// Entries are matched by exact name; with duplicate names only the first is used.
			FunctionFragility fragility = FunctionFragilities.Where(f => f.Name == functionName)
				.FirstOrDefault();

			// In editor mode no check runs and null is returned whether or not the dialog is
			// confirmed.
			if (showEditor)
			{
				// ReSharper disable AccessToModifiedClosure
				var editor = new FunctionFragilityEditor();

				editor.Title = "Edit Function Fragility (" + functionName + ")";
				if (fragility != null)
				{
					editor.Condition = fragility.Condition;
					editor.Text = fragility.Text;
				}

				bool? result = editor.ShowDialog();
				if (result == true)
				{
					if (fragility == null)
					{
						fragility = new FunctionFragility();
						fragility.Name = functionName;
						FunctionFragilities.Add(fragility);
					}

					fragility.Condition = editor.Condition;
					fragility.Text = editor.Text;
					// Clearing the cached method makes the next check compile the edited
					// condition.
					fragility.MethodInfo = null;

					// Confirming an empty or whitespace condition deletes the entry, including one
					// just added above.
					if (string.IsNullOrWhiteSpace(fragility.Condition))
					{
						FunctionFragilities.Remove(fragility);
					}

					// The whole list is rewritten on each confirmed edit.
					using (Stream stream = File.Create(FunctionFragilityListFilePath))
					{
						XmlSerializer.Serialize(stream, FunctionFragilities);
					}
				}

				return null;
			}

			if (fragility == null || imageDocument == null)
			{
				return null;
			}

			// Compiles at most once per entry until its condition is edited.
			if (fragility.MethodInfo == null)
			{
				CompilerResults compilerResults = CompileCondition(fragility.Condition);

				fragility.MethodInfo = compilerResults.CompiledAssembly.GetType("FunctionFragilityConditionAnalyzer")
										   .GetMethod("IsFragile", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public);
			}

			// TilesCount is the rounded reciprocal of the smallest scale, e.g. scales 1, 0.5 and
			// 0.25 give 1 / 0.25 = 4; with no scales it stays 1.
			int tilesCount = 1;
			if (imageDocument.SubBlocks.Scales.Count() > 0)
			{
				double minZoom = imageDocument.SubBlocks.Scales.Min();
				tilesCount = Convert.ToInt32(1 / minZoom);
			}

			// Argument order must match the IsFragile parameter list in the template string
			// exactly.
			object result2 = fragility.MethodInfo.Invoke(
				null,
				new object[]
					{
						imageDocument.Size,
						imageDocument.SubBlocks.TotalMemorySize,
						imageDocument.Bounds.SizeX,
						imageDocument.Bounds.SizeY,
						imageDocument.Bounds.SizeZ,
						imageDocument.Bounds.SizeC,
						imageDocument.Bounds.SizeT,
						imageDocument.Bounds.SizeR,
						imageDocument.Bounds.SizeS,
						imageDocument.Bounds.SizeI,
						imageDocument.Bounds.SizeB,
						imageDocument.Bounds.SizeM,
						imageDocument.Bounds.SizeH,
						imageDocument.Bounds.SizeV,
						imageDocument.SubBlocks.Count,
						tilesCount,
						Environment.ProcessorCount
					});

			if (!(bool)result2)
			{
				return null;
			}

			// An entry without text falls back to the localized default message, and the result is
			// prefixed with the function name.
			string more = fragility.Text;
			if (string.IsNullOrEmpty(more))
			{
				more = DefaultWarningText;
			}

			return functionName + ": " + more;
		}

		/// <summary>
		/// Shared by Check and the editor; the editor rejects a condition whose compilation reports
		/// errors.
		/// </summary>
		internal static CompilerResults CompileCondition(string condition)
		{
			string expr = FunctionFragilityConditionAnalyzerCodeString.Replace("#condition#", condition);
			return ExpressionCompiler.Compile(expr, string.Empty, false);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// One persisted rule: function name, condition expression and optional warning text.
		/// </summary>
		public class FunctionFragility
		{
			#region Public Properties

			public string Name
			{
				get;
				set;
			}

			public String Condition
			{
				get;
				set;
			}

			public string Text
			{
				get;
				set;
			}

			#endregion

			#region Internal Properties

			/// <summary>
			/// Cache of the compiled IsFragile method; excluded from XML so it is rebuilt after
			/// loading.
			/// </summary>
			[XmlIgnore]
			internal MethodInfo MethodInfo
			{
				get;
				set;
			}

			#endregion
		}

		/// <summary>
		/// Dialog with two boxes, the condition above and the warning text below; it has no
		/// buttons, so only the key handler sets a true result.
		/// </summary>
		internal class FunctionFragilityEditor : Window
		{
			private TextBox conditionBox;
			private TextBox textBox;

			public FunctionFragilityEditor()
				: base()
			{
				StackPanel stackPanel = new StackPanel();
				this.Content = stackPanel;

				conditionBox = new TextBox();
				conditionBox.Height = 100;
				conditionBox.Width = 400;

				textBox = new TextBox();
				textBox.Height = 100;
				textBox.Width = 400;

				stackPanel.Children.Add(conditionBox);
				stackPanel.Children.Add(textBox);
				this.KeyDown += FunctionFragilityEditor_KeyDown;
				this.SizeToContent = SizeToContent.WidthAndHeight;
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				this.WindowStyle = WindowStyle.ToolWindow;
			}

			public string Condition
			{
				get
				{
					return conditionBox.Text;
				}

				set
				{
					conditionBox.Text = value;
				}
			}

			public string Text
			{
				get
				{
					return textBox.Text;
				}

				set
				{
					textBox.Text = value;
				}
			}

			private void FunctionFragilityEditor_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
			{
				// Right Alt plus S confirms. An empty condition is accepted so that confirming
				// removes the entry. A condition that fails to compile shows the first error and
				// keeps the dialog open.
				if ((e.Key == Key.S || (e.Key == Key.System && e.SystemKey == Key.S)) && Keyboard.IsKeyDown(Key.RightAlt))
				{
					var compilerResults = FunctionFragilityChecker.CompileCondition(Condition);

					if (string.IsNullOrWhiteSpace(Condition) || compilerResults.Errors.Count == 0)
					{
						this.DialogResult = true;
					}
					else
					{
						MessageBox.Show(this, compilerResults.Errors[0].ErrorText, "Compiler Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}

					e.Handled = true;
				}
			}
		}

		#endregion
	}
}
