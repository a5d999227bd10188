/*
 * Hosts IronPython engines for the application. Each PythonScripter owns one engine, a global
 * scope filled by a built-in import script, and the PythonScript whose hidden and public parts it
 * edits and runs. PythonScripterItems pools scripters in a linked free list: GetItem pops or
 * creates one and runs its hidden section again only when the file name or the file's write time
 * changed, and PutItem hands it back. The scripter also evaluates watch expressions through a
 * reserved global and offers line helpers that find lines by counting '\n'.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IronPython.Compiler;
using IronPython.Compiler.Ast;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using Microsoft.Scripting.Hosting.Providers;
using IronPython.Runtime;
using Microsoft.Scripting.Runtime;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Processing;
using System.Reflection;
using System.IO;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting.Shell;

namespace Zenlelio.Micro.Analyzing.Script
{
	/// <summary>
	/// PythonScripterItem hold scripter corresponding to a file name.
	/// </summary>
	public class PythonScripterItem
	{
		/// <summary>
		/// Each item owns its own scripter, so every pooled entry has a separate engine and global
		/// scope.
		/// </summary>
		internal PythonScripterItem()
		{
			PythonScripter = new PythonScripter();
		}
		public PythonScripter PythonScripter
		{
			get;
			set;
		}
		/// <summary>
		/// Link to the next idle item; meaningful only while this item is in the free list.
		/// </summary>
		internal PythonScripterItem Next
		{
			get;
			set;
		}
		/// <summary>
		/// Write time of FileName when it was last loaded, compared in GetItem to decide whether to
		/// reload.
		/// </summary>
		internal DateTime DateTime
		{
			get;
			set;
		}
		internal string FileName
		{
			get;
			set;
		}
	}
	public class PythonScripterItems
	{
		/// <summary>
		/// Head of a stack of idle items: PutItem pushes and GetItem pops, so the most recently
		/// returned item is reused first.
		/// </summary>
		private PythonScripterItem freeList;
		private string lastFileName;
		private object syncObject = new object();

		/// <summary>
		/// if an item is available in the free list, get it, otherwise, create a new one
		/// and return that. The item is removed from the free list so you must return it
		/// </summary>
		public PythonScripterItem GetItem(string fileName)
		{
			PythonScripterItem item;
			lock (syncObject)
			{
				// A new item has a null FileName, which forces the load below.
				if (freeList == null)
				{
					lastFileName = fileName;
					item = new PythonScripterItem();
				}
				else
				{
					item = freeList;
					freeList = item.Next;
				}

				// check file's last write time.
				var lastWrite = File.GetLastWriteTime(fileName);
				// A reused item whose file and write time are unchanged keeps the globals from
				// earlier runs. Execute swallows script errors, so a failing hidden section still
				// marks the item as loaded. All of this runs under the lock, so other callers wait
				// while the script executes.
				if (item.FileName != fileName || item.DateTime != lastWrite)
				{
					var x = item.PythonScripter;

					// LoadLight replaces the text but keeps the existing scope, unlike Load.
					x.LoadLight(fileName);
					var globals = x.PythonEngine.Runtime.Globals;
					x.Execute(x.TextHidden);

					item.FileName = fileName;
					item.DateTime = lastWrite;
				}

				return item;
			}
		}

		/// <summary>
		/// return an item to the free list
		/// </summary>
		public void PutItem(PythonScripterItem item)
		{
			lock (syncObject)
			{
				// The item keeps its FileName and DateTime, so a later GetItem for the same
				// unchanged file skips the reload.
				item.Next = freeList;
				freeList = item;
			}
		}

		/// <summary>
		/// get the number of items in the free list
		/// warning this is *far* from an atomic operation (always use a lock)
		/// </summary>
		public int Count
		{
			get
			{
				// Walks the whole list without taking syncObject.
				int count = 0;
				//not locked
				for (PythonScripterItem item = freeList; item != null; item = item.Next)
					count++;
				return count;
			}
		}
		/// <summary>
		/// Clear all items.
		/// </summary>
		public void Clear()
		{
			// Only idle items are dropped; items that are checked out can still be pushed back
			// later with PutItem.
			lock (syncObject)
			{
				freeList = null;
			}
		}
	}
	/// <summary>
	/// Python エンジンを提供する
	/// </summary>
	public class PythonScripter
	{
		/// <summary>
		/// Names reported as the script environment's variables, rebuilt with the same three names
		/// on each scope initialization.
		/// </summary>
		private List<String> environmentVariables = new List<String>();
		private PythonScript pythonScript;
		private ScriptEngine scriptEngine;
		private string lastFileName;

		#region events ...
		public event EventHandler ScriptEngineReset;
		public event EventHandler ScriptEngineTextUpdate;
		public event EventHandler ScriptEngineSelectedTextChanged;

		#endregion
		public PythonScripter()
		{
			scriptEngine = Python.CreateEngine();
			Python.SetTrace(scriptEngine, OnTraceback);
			// InitializeScope raises ScriptEngineReset, but no handler can be attached yet while
			// the constructor runs.
			InitializeScope();
		}

		/// <summary>
		/// Python環境の変数リスト
		/// </summary>
		public List<String> EnvironmentVariables
		{
			get
			{
				return environmentVariables;
			}
		}

		/// <summary>
		/// pythonのエンジン
		/// </summary>
		public ScriptEngine PythonEngine
		{
			get
			{
				return scriptEngine;
			}
		}

		/// <summary>
		/// 現在編集中のpythonスクリプト
		/// </summary>
		public PythonScript PythonScript
		{
			get
			{
				// The document is created on first access, so Text and the section properties
				// never see a null script.
				if (pythonScript == null)
				{
					pythonScript = new PythonScript();
				}
				return pythonScript;
			}
			set
			{
				pythonScript = value;
			}
		}
		/// <summary>
		/// 現在編集中のpythonスクリプトのファイル名
		/// </summary>
		public string FileName
		{
			get
			{
				return lastFileName;
			}
			set
			{
				lastFileName = value;
			}
		}

		/// <summary>
		/// Scripterのテキスト
		/// </summary>
		public string Text
		{
			get
			{
				return PythonScript.Text;
			}
			set
			{
				PythonScript.Text = value;
			}
		}

		/// <summary>
		/// Scripterの選択中のテキスト
		/// </summary>
		public string SelectedText
		{
			get
			{
				return PythonScript.SelectedText;
			}
			set
			{
				PythonScript.SelectedText = value;
				if (ScriptEngineSelectedTextChanged != null)
					ScriptEngineSelectedTextChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// 選択スタート位置
		/// </summary>
		public int SelectStart { get; set; }
		/// <summary>
		/// 選択スタートライン番号(0から）
		/// </summary>
		public int SelectStartLine { get; set; }
		/// <summary>
		/// 選択終了ライン番号(0から）
		/// </summary>
		public int SelectEndLine { get; set; }
		/// <summary>
		/// Scripterにテキストを入れる（主にコンソールからの入力のため）
		/// </summary>
		public void SetText(string text)
		{
			// Only the public section is replaced; the hidden part stays as it was.
			TextPublic = text;
			if (ScriptEngineTextUpdate != null)
				ScriptEngineTextUpdate(this, new EventArgs());
		}
		/// <summary>
		/// スクリプトの非公開部分
		/// </summary>
		public string TextHidden
		{
			get
			{
				return PythonScript.TextHidden;
			}
			set
			{
				PythonScript.TextHidden = value;
			}
		}
		/// <summary>
		/// スクリプトの公開部分
		/// </summary>
		public string TextPublic
		{
			get
			{
				return PythonScript.TextPublic;
			}
			set
			{
				PythonScript.TextPublic = value;
			}
		}
		/// <summary>
		/// pythonのスクリプトスコープをリセットする
		/// </summary>
		public void Reset()
		{
			// Discards every global, including values left by earlier runs, and rebuilds the scope
			// from the import script.
			scriptEngine.Runtime.Shutdown();
			InitializeScope();
		}
		/// <summary>
		/// スクリプトスコープに変数を登録する
		/// </summary>
		/// <param name="name">変数名</param>
		/// <param name="value">値</param>
		public void SetVariable(string name, Object value)
		{
			var scope = scriptEngine.Runtime.Globals;
			if (scope == null)
				return;
			scope.SetVariable(name, value);
		}
		private void InitializeScope()
		{
			// Starting from an empty list keeps repeated resets from piling up duplicate names.
			environmentVariables.Clear();

			var appPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
			appPath = Path.Combine(appPath, "PythonScript");

			var externalLibsPath = (appPath + ";" + ProcessingGlobals.Instance.AppRootPath);

			scriptEngine.SetSearchPaths(externalLibsPath.Split(';'));

			// A fresh scope replaces the previous globals. FeatureManager is the only variable set
			// from C# before the import script runs.
			scriptEngine.Runtime.Globals = scriptEngine.CreateScope();
			var globals = scriptEngine.Runtime.Globals;
			globals.SetVariable("FeatureManager", FeatureManager.Instance);

			environmentVariables.Add("Analyzer");
			environmentVariables.Add("Docs");
			environmentVariables.Add("App");

			var ctx = HostingHelpers.GetLanguageContext(scriptEngine);
			var pyctx = ctx as IronPython.Runtime.PythonContext;
			var options3 = pyctx.Options;

			var scriptPath = Path.Combine(appPath, "ZenPythonSite.py");
			string siteFileText = string.Empty;
			siteFileText = @"

import sys
import clr

clr.AddReferenceByPartialName(""System"")
from System import *
from System.Collections import *
from System.Collections.Generic import *

clr.AddReferenceByPartialName(""WindowsBase"")
from System.Windows import *

clr.AddReferenceByPartialName(""PresentationCore"")
clr.AddReferenceByPartialName(""PresentationFramework"")
from System.Windows import *
from System.Windows.Controls import *
from System.Windows.Media import *

clr.AddReferenceByPartialName(""Zenlelio.Micro"")
from Zenlelio.Micro import *
from CyriTix import *
from CyriTix.Primitives import *
from Zenlelio.Micro.Utilities import *
from Zenlelio.Micro.Graphics import *
from Zenlelio.Micro.Data import *

#clr.AddReferenceByPartialName(""Zenlelio.Micro.GUI"")
#from CyriTix.Controls import *
#from Zenlelio.Micro.Controls import *

# Zenlelio.Micro holds the processing views as well
from Zenlelio.Micro.Analyzing.Controls import *

# and the processing and analysis
from Zenlelio.Micro.Processing import *
from Zenlelio.Micro.Analyzing import *
from Zenlelio.Micro.Analyzing.Regions import *
from Zenlelio.Micro.Analyzing.Measurement import *
from Zenlelio.Micro.Analyzing.Apl import *
from Zenlelio.Micro.Analyzing.Processing import *
from Zenlelio.Micro.Analyzing.Parameters import *

# and the scripting API
from Zenlelio.Micro.Scripting import *
from Zenlelio.Micro.Scripting.Enumerations import *

Zen = ZenWrapperLM.Instance
ZenImage = ZenImageLM

";

			// Any failure in the import script, such as an assembly that cannot be found, is
			// written to the trace output and otherwise ignored. The scope then holds only the
			// names imported before the failing line.
			try {
				var source = scriptEngine.CreateScriptSourceFromString(siteFileText, SourceCodeKind.Statements);
				source.Execute(scriptEngine.Runtime.Globals);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex);

			}

			// Listeners are notified only after the import script has run, so they see the
			// finished scope.
			if (ScriptEngineReset != null)
				ScriptEngineReset(this, new EventArgs());

		}

		public void Load(string filename)
		{
			FileName = filename;
			using (TextReader reader = File.OpenText(filename)) {
				Text = reader.ReadToEnd();
			}
			// Resetting after reading gives the new script a clean scope; LoadLight keeps the
			// current globals instead.
			Reset();
		}
		/// <summary>
		/// DLL呼び出し専用のデフォルトスクリプト
		/// </summary>
		public void LoadLight(string filename)
		{
			FileName = filename;
			using (TextReader reader = File.OpenText(filename)) {
				Text = reader.ReadToEnd();
			}
		}

		public void Save()
		{
			// FileName must already be set by Load, LoadLight or SaveAs.
			File.WriteAllText(FileName, Text);
		}

		public void SaveAs(string filename)
		{
			FileName = filename;
			File.WriteAllText(filename,Text);
		}

		/// <summary>
		/// スクリプトを実行する
		/// </summary>
		public void Execute()
		{
			Execute(Text);
		}
		/// <summary>
		/// スクリプトを実行する
		/// </summary>
		public object Execute(string text)
		{
			// Errors are swallowed, so a failed run returns null just like a script without a
			// result, and no time is logged for it.
			Microsoft.Scripting.Hosting.ScriptSource source = PythonEngine.CreateScriptSourceFromString(text, SourceCodeKind.File);
			Object ret = null;
			try {
				System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
				ret = source.Execute(scriptEngine.Runtime.Globals);
				sw.Stop();
				TimingLog.Instance.SetAt("Python Execution Time", "Python", sw.Elapsed.TotalMilliseconds, "PythonX");
			}
			catch
			{
			}
			return ret;
		}
		/// <summary>
		/// スクリプトソースを作成する（実行しない）
		/// </summary>
		public object SetProgram(string text)
		{
			PythonEngine.CreateScriptSourceFromString(text, SourceCodeKind.File);
			return null;
		}
		/// <summary>
		/// スクリプトを実行する
		/// </summary>
		public object ExecuteFromString(string text)
		{
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			// Unlike Execute, errors reach the caller, and GetWatchValue relies on this to detect
			// a bad expression. Time is logged only when the statements finish.
			Microsoft.Scripting.Hosting.ScriptSource source = PythonEngine.CreateScriptSourceFromString(text, SourceCodeKind.Statements);
			Object ret = null;
			ret = source.Execute(scriptEngine.Runtime.Globals);
			sw.Stop();
			TimingLog.Instance.SetAt("Python Execution Time", "Python", sw.Elapsed.TotalMilliseconds, "PythonX");
			return ret;
		}

		private static bool checkMember(MemberInfo mi, object arg) {
			// Exact, case-sensitive match against the name passed as the filter argument.
			if (mi.Name != (string)arg) return false;
			return true;
		}

		public string GetWatchValue(string expression, bool longFormat)
		{
			var typeName = string.Empty;
			return GetWatchValue(expression, out typeName, longFormat);
		}
		public string GetWatchValue(string expression, out string typeName, bool longFormat)
		{
			typeName = string.Empty;
			if (String.IsNullOrEmpty(expression))
			{
				return "";
			}

			var engine = this.PythonEngine;
			var globals = engine.Runtime.Globals;
			object _obj;
			// The reserved global watchX receives each watched value. If it does not exist yet, it
			// is first bound to this scripter.
			var bret = globals.TryGetVariable("watchX", out _obj);
			if (!bret) {
				globals.SetVariable("watchX", this);
				bret = globals.TryGetVariable("watchX", out _obj);
			}

			try {
				// The expression runs as an assignment statement, so its side effects change the
				// shared globals, and watchX keeps the last value afterwards. A syntax or runtime
				// error gives an empty string.
				ExecuteFromString("watchX=" + expression);
			} catch { 
				return "";
			}
			
			var result = globals.GetVariable("watchX");
			// Python None arrives as null, so an expression that evaluates to None also gives an
			// empty string.
			if (result == null) {
				return "";
			}

			var watch = string.Empty;
			var ops = engine.Operations;
			var xx = ops.IsCallable(result);
			var xx2 = result.GetType();

			typeName = xx2.ToString();

			// Lists are checked first and shown by count. A two-item Python list gives "Count: 2",
			// or in long format the expression, the list's text and "{Count=2}".
			IList resList = (result as IList);
			if (resList != null)
			{
				if (longFormat)
					watch = string.Format("{0} {1} {{Count={2}}}", expression, result, resList.Count);
				else
					watch = string.Format("Count: {0}", resList.Count);
			}
			else if (xx2.IsValueType || xx2 == typeof(string))
			{
				// Watching "a" with a = 3 gives "3" in short form and "a System.Int32 (3)" in long
				// form.
				if (longFormat)
					watch = string.Format("{0} {1} ({2})", expression, xx2.ToString(), result.ToString());
				else
					watch = string.Format("{0}", result.ToString());
			}
			else
			{
				try
				{
					// Other objects are described by a public instance Name property or method
					// when one exists. Without one, only the long format shows the expression and
					// type, and the short format stays empty.
					MemberInfo[] nameMembers = xx2.FindMembers(MemberTypes.Method | MemberTypes.Property,
						BindingFlags.Instance | BindingFlags.Public,
						new MemberFilter(checkMember), "Name");
					if (nameMembers.Length > 0)
					{
						var value = xx2.InvokeMember("Name", BindingFlags.Public | BindingFlags.Instance
							| BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, result, new object[] { });
						var sv = Convert.ToString(value);
						if (longFormat)
							watch = string.Format("{0} {1} ({2})", expression, xx2.ToString(), sv);
						else
							watch = string.Format("{0}", sv);
					}
					else if (longFormat)
					{
						watch = string.Format("{0} {1}", expression, xx2.ToString());
					}
				}
				catch (MissingMethodException)
				{
				}
			}

			return watch;
		}
		/// <summary>
		/// スクリプトスコープで選択された文字列を実行する
		/// </summary>
		public object ExecuteSelectedText()
		{
			// Runs exactly the selected characters in the shared globals; errors reach the caller.
			Microsoft.Scripting.Hosting.ScriptSource source = PythonEngine.CreateScriptSourceFromString(SelectedText, SourceCodeKind.File);
			Object ret = null;
			ret = source.Execute(scriptEngine.Runtime.Globals);
			return ret;
		}
		/// <summary>
		/// スクリプトスコープで選択されたライン全体を実行する（行頭・行尾の部分選択の際は、その行全体が実行される）
		/// </summary>
		public object ExecuteSelectedTextLines()
		{
			// Expands the selection to whole lines of the public section, so a partly selected
			// line runs in full.
			Microsoft.Scripting.Hosting.ScriptSource source = PythonEngine.CreateScriptSourceFromString(SelectedTextFromLines, SourceCodeKind.File);
			Object ret = null;
			ret = source.Execute(scriptEngine.Runtime.Globals);
			return ret;
		}
		/// <summary>
		/// スクリプトからASTを作成する
		/// </summary>
		public PythonAst GetAst(string text)
		{
			var scriptEngine = this.PythonEngine;
			var ipContext = HostingHelpers.GetLanguageContext(scriptEngine) as IronPython.Runtime.PythonContext;
			var sourceUnit = ipContext.CreateSnippet(text, SourceCodeKind.Statements);
			var ctx1 = new Microsoft.Scripting.Runtime.CompilerContext(sourceUnit, ipContext.GetCompilerOptions(), Microsoft.Scripting.ErrorSink.Null);
			var pyOptions = new IronPython.Runtime.PythonOptions();

			var parser = Parser.CreateParser(ctx1, pyOptions);
			PythonAst ast = null;
			try
			{
				// Any exception while parsing yields null, so check the result before handing it
				// to PythonExprAnalyzer, whose Analyze dereferences its body.
				ast = parser.ParseFile(false);
			}
			catch
			{
			}
			return ast;
		}

		#region string/integer function ...
		public static string InsertTextBefore(string text, string textInsert, int charIndex)
		{
			// charIndex must lie between 0 and the text length, or Substring throws.
			string before = text.Substring(0, charIndex);
			string after = text.Substring(charIndex);
			return before + textInsert + after;
		}

		public static Int32 GetLineIndexFromCharacterIndex(string text, int charIndex)
		{
			Int32 maxLen = text.Length;
			if (charIndex > maxLen)
			{
				return 0;
			}

			Int32 ret = 0;
			for (Int32 i = 0; i < charIndex; i++)
			{
				if (text[i] == '\n')
				{
					ret++;
				}
			}
			return ret;
		}
		/// <summary>
		/// 行番号（indexは0から始まる）から文字の位置を探す
		/// </summary>
		public static int GetCharacterIndexFromLineIndex(string text, int lineIndex)
		{
			if (text == null)
			{
				return 0;
			}
			if (lineIndex <= 0)
			{
				return 0;
			}

			Int32 maxLen = text.Length;
			Int32 countNewLine = 0;

			for (Int32 i = 0; i < maxLen; i++)
			{
				if (text[i] == '\n')
				{
					countNewLine++;
					if (countNewLine == lineIndex)
					{
						return i+1;
					}
				}
			}
			return 0;
		}
		public static int GetLineIndex(string text, string textPattern)
		{
			if (text == null)
			{
				return 0;
			}

			Int32 pos = text.IndexOf(textPattern);
			if (pos < 0)
			{
				return 0;
			}

			return GetLineIndexFromCharacterIndex(text, pos);
		}

		public static string DeleteTextBetween(string text, string textStart, string textEnd)
		{
			if (text == null)
			{
				return text;
			}

			Int32 posStart = GetLineIndex(text, textStart);
			Int32 posEnd = GetLineIndex(text, textEnd);
			posStart++;

			return DeleteTextBetween(text, posStart, posEnd);
		}
		public static string DeleteTextBetween(string text, int lineIndexStart, int lineIndexEnd)
		{
			if (text == null)
			{
				return text;
			}

			Int32 charIndexStart = GetCharacterIndexFromLineIndex(text, lineIndexStart);
			Int32 charIndexEnd = GetCharacterIndexFromLineIndex(text, lineIndexEnd);

			// Expects lineIndexEnd at or after lineIndexStart.
			string before = text.Substring(0, charIndexStart);
			string after = text.Substring(charIndexEnd);
			return before + after;
		}

		public static string InsertText(string text, string textInsert, int lineIndex)
		{
			if (text == null)
			{
				return text;
			}

			// A line past the last newline maps to 0, so the text is then inserted at the very
			// beginning.
			Int32 charIndex = GetCharacterIndexFromLineIndex(text, lineIndex);

			string before = text.Substring(0, charIndex);
			string after = text.Substring(charIndex);
			return before + textInsert + after;
		}
		public static string SubstituteText(string text, string textInsert, int lineIndex, int charofs)
		{
			if (text == null)
			{
				return text;
			}
			// lineIndex counts from the line that holds charofs, and that whole target line, with
			// its line break, is replaced. In "a\nb\nc" with charofs 2 and lineIndex 0, positions
			// 2 to 4 ("b\n") are replaced.
			Int32 lineIndex0 = GetLineIndexFromCharacterIndex(text, charofs);
			lineIndex += lineIndex0;

			Int32 charIndexStart = GetCharacterIndexFromLineIndex(text, lineIndex);
			Int32 charIndexEnd = GetCharacterIndexFromLineIndex(text, lineIndex + 1);
			if (charIndexEnd <= 0)
				charIndexEnd = text.Length;


			string before = text.Substring(0, charIndexStart);
			string after = text.Substring(charIndexEnd);
			return before + textInsert + after;
		}
		#endregion

		#region method  ...
		/// <summary>
		/// 選択された行から選択解除された行頭までを実行するpythonコードにして返す
		/// </summary>
		public String SelectedTextFromLines
		{
			get
			{
				// Line numbers count within TextPublic, not within the joined text with its hidden
				// part.
				var charIndexS = GetCharacterIndexFromLineIndex(TextPublic, SelectStartLine);
				var charIndexE = GetCharacterIndexFromLineIndex(TextPublic, SelectEndLine + 1);
				if (charIndexE <= 0)
					charIndexE = TextPublic.Length;
				return TextPublic.Substring(charIndexS, charIndexE - charIndexS);
			}
		}

		/// <summary>
		/// 現在のスクリプトの二つの行パターン間のテキストを置き換える
		/// newText スクリプトに加えるテキスト
		/// startPattern 置き換えるのスクリプトの行から始まる文字列
		/// endPattern 置き換えるのスクリプトの行までの文字列
		/// </summary>
		public void SubstituteTextBetween(string newText, string startPattern, string endPattern)
		{
			var text0 = TextPublic;
			text0 = DeleteTextBetween(text0, startPattern, endPattern);
			// newText goes at the start of the line after the start pattern, which is now the
			// end-pattern line. Without a trailing line break it runs into that line.
			var lineIndex = GetLineIndex(text0, startPattern);
			lineIndex++;
			text0 = InsertText(text0, newText, lineIndex);
			// Raises ScriptEngineTextUpdate after replacing the public section.
			SetText(text0);
		}

		public int GetLineIndexFromCharacterIndex(int charIndex)
		{
			string text = TextPublic;
			Int32 maxLen = text.Length;
			if (charIndex >= maxLen)
			{
				return 0;
			}

			Int32 ret = 0;
			for (Int32 i = 0; i < charIndex; i++)
			{
				if (text[i] == '\n')
				{
					ret++;
				}
			}
			return ret;
		}
		#endregion

		#region callback  ...

		/// <summary>
		/// Python 実行中のトレースCallback
		/// </summary>
		private IronPython.Runtime.Exceptions.TracebackDelegate OnTraceback(IronPython.Runtime.Exceptions.TraceBackFrame frame, string result, object payload)
		{
			switch (result) {
				case "call":
				case "line":
				case "return":
					break;
			}
			// Returning the same handler keeps it as the local trace function, so tracing
			// continues within the frame.
			return new IronPython.Runtime.Exceptions.TracebackDelegate(this.OnTraceback);
		}

		#endregion
	}
}
