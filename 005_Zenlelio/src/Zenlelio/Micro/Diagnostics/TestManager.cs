/*
 * Finds test classes by attribute, keeps one TestResult entry per class in a shared observable
 * list, runs them by reflection and writes the results as XML. The singleton constructor fills the
 * list through AssemblyAttributeReflector. LoadTestsFromFile adds more entries from an assembly
 * file. A run replaces each selected entry with a fresh TestResult, so the list holds only the
 * latest outcome. Microsoft-style classes run their attributed methods, and other classes run
 * through TesterBase.RunAllTests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Diagnostics
{
	/// <summary>
	/// Manages all available system tests.
	/// </summary>
	public class TestManager
	{
		/// <summary>
		/// Lazy&lt;T&gt; with its default thread-safety mode builds the manager once, on first
		/// access to Instance, so Populate runs once at that point.
		/// </summary>
		private static readonly Lazy<TestManager> Lazy = new Lazy<TestManager> (() => new TestManager ());
		/// <summary>
		/// Entries are replaced in place by InternalRunAsync, so a bound view receives Replace
		/// notifications instead of a new collection.
		/// </summary>
		ObservableCollection<TestResult> items = new ObservableCollection<TestResult>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TestManager"/> class.
		/// </summary>
		private TestManager()
		{
			Populate();
		}

		/// <summary>
		/// Returns the singleton instance of the <see cref="TestManager"/>.
		/// </summary>
		public static TestManager Instance
		{
			get { return Lazy.Value; }
		}

		/// <summary>
		/// Gets the available tests.
		/// </summary>
		public ObservableCollection<TestResult> Tests
		{
			get
			{
				// An empty list triggers a new reflection scan, so while nothing is found every
				// access scans again.
				if (items.Count == 0)
				{
					Populate();
				}
				return items;
			}
		}

		/// <summary>
		/// Write the results of the tests as xml to a file.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		public void SaveResultsToFile(string fileName)
		{
			var xDocument = new XStorage("Tests");

			// Reading Tests rather than the field means an empty list is populated before it is
			// saved.
			foreach (TestResult action in this.Tests)
			{
				var testResult = xDocument.AddElement("TestResult");
				action.SaveToXml(testResult);
			}
			// FileMode.Create truncates an existing file, so earlier results are overwritten.
			using (FileStream stream = new FileStream(fileName, FileMode.Create))
			{
				xDocument.SaveFormatted(stream);
			}
		}

		/// <summary>
		/// Runs the selected tests asynchronous.
		/// </summary>
		/// <param name="testResult">The test result.</param>
		/// <returns>A <see cref="Task"/> returning the result of the test.</returns>
		public async Task RunTestAsync(TestResult testResult)
		{
			await InternalRunAsync(testResult);
		}

		/// <summary>
		/// Runs all the tests asynchronous.
		/// </summary>
		/// <returns>A <see cref="Task"/>.</returns>
		public async Task RunAllTestsAsync()
		{
			// A null selection matches every entry in InternalRunAsync.
			await InternalRunAsync(null);
		}

		/// <summary>
		/// Reads the TypeInfo objects defining the system tests from the passed file.
		/// </summary>
		/// <param name="f">The f.</param>
		public void LoadTestsFromFile(string f)
		{
			TypesCollection tests = new TypesCollection();
			TypesCollection testers = new TypesCollection();

			Assembly assembly = Assembly.LoadFile(f);
			if (assembly == null)
			{
				return;
			}

			string assemblyName = Path.GetFileNameWithoutExtension(f);

			Type[] types = assembly.GetTypes();
			foreach (Type type in types)
			{
				// Only public classes are considered, and nested or non-class types are ignored.
				if (type.IsPublic && type.IsClass)
				{
					object[] attributes;
					try
					{
						// A type whose attributes cannot be resolved is skipped and does not abort
						// the scan.
						attributes = type.GetCustomAttributes(false);
					}
					catch (TypeLoadException)
					{
						continue;
					}
					foreach (var attribute in attributes)
					{
						var targetAttribute = attribute as Attribute;
						if (targetAttribute == null)
						{
							continue;
						}
						var typeName = targetAttribute.GetType().ToString();
						// Matching uses the suffix of the attribute's full type name, so an
						// attribute from any namespace whose name ends in TestClassAttribute marks
						// the class as a Microsoft-style test.
						if (typeName.EndsWith(nameof(MicrosoftTestClassAttribute)) ||
							typeName.EndsWith("TestClassAttribute"))
						{
							type.ToString();
							TypeInformation info = new TypeInformation(type, assemblyName, false);
							tests.Add(info);
						}
						else if (typeName.EndsWith(nameof(SystemTesterAttribute)))
						{
							type.ToString();
							TypeInformation info = new TypeInformation(type, assemblyName, false);
							testers.Add(info);
						}
					}
				}
			}

			// Testers are added before Microsoft-style tests, which is the same order Populate
			// uses.
			if (testers.Count > 0)
			{
				var newInfos = BuildTestInfos(testers, false);
				AddTests(newInfos);
			}
			if (tests.Count > 0)
			{
				var newInfos = BuildTestInfos(tests, true);
				AddTests(newInfos);
			}
		}

		private void Populate()
		{
			TypesCollection newInfos =
				AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof (SystemTesterAttribute));
			var tests = BuildTestInfos(newInfos, false);
			AddTests(tests);

			newInfos = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof (MicrosoftTestClassAttribute));
			var msTests = BuildTestInfos(newInfos, true);
			AddTests(msTests);
		}

		private void AddTests(IEnumerable<TestResult> items)
		{
			foreach (TestResult testResult in items)
			{
				this.items.Add(testResult);
			}
		}

		private List<TestResult> BuildTestInfos(TypesCollection infoCollection, bool isMsTest)
		{
			var results = new List<TestResult>();
			foreach (TypeInformation testerTypeInformation in infoCollection.Values)
			{
				var testResult = new TestResult();
				testResult.IsMicrosoftTest = isMsTest;
				testResult.Result = TestResult.ResultCode.NotStarted;
				testResult.Name = testerTypeInformation.TypeName;
				testResult.TesterTypeInformation = testerTypeInformation;
				results.Add(testResult);
			}

			return results;
		}

		private async Task InternalRunAsync(TestResult selectedTest)
		{
			// An index loop is used because items[j] is reassigned during the loop, and replacing
			// an element while a foreach enumerates an ObservableCollection would throw.
			for (int j = 0; j < items.Count; j++)
			{
				if ((selectedTest == null) || (items[j] == selectedTest))
				{
					// A new object is built rather than the old entry being reset, so children
					// from a previous run are not carried over.
					var result = new TestResult();
					result.Result = TestResult.ResultCode.NotStarted;
					result.Name = items[j].Name;
					result.IsMicrosoftTest = items[j].IsMicrosoftTest;
					result.TesterTypeInformation = items[j].TesterTypeInformation;

					object testInstance = null;
					try
					{
						if (result.TesterTypeInformation != null)
						{
							testInstance = result.TesterTypeInformation.CreateInstance();
						}
					}
					catch (Exception ex)
					{
						result.Message = ex.Message;
					}
					finally
					{
						// When no instance could be created, the entry is replaced right away with
						// a result that carries the creation error or a "Cannot load" message, and
						// the timed run below is skipped.
						if (testInstance == null)
						{
							items[j] = result;
							result.Message = result.Message ?? ("Cannot load " + result.TesterTypeInformation.TypeName);
						}
					}

					if (testInstance != null)
					{
						Stopwatch watch = Stopwatch.StartNew();
						var methods = testInstance.GetType().GetMethods();

						// items[j] is still the original entry here, because it is replaced only
						// when creation failed.
						if (items[j].IsMicrosoftTest)
						{
							InvokeMsUnitTest(testInstance, methods, result);
						}
						else
						{
							var tester = testInstance as TesterBase;
							if (tester != null)
							{
								if (tester.CheckIsTestAvailable())
								{
									await tester.RunAllTests(result);
								}
								else
								{
									result.Result = TestResult.ResultCode.Skipped;
									result.Message = "Test not applicable for this system.";
								}
							}
						}

						watch.Stop();
						result.ElapsedTime = watch.Elapsed;
						result.Verify();
						result.IsMicrosoftTest = items[j].IsMicrosoftTest;
						items[j] = result;
					}
				}
			}
		}

		/// <summary>
		/// Initialize methods run once per class, before all test methods and not before each one,
		/// and cleanup methods run once at the end.
		/// </summary>
		private void InvokeMsUnitTest(object instance, MethodInfo[] methods, TestResult result)
		{
			// Invoke initialize methods
			InvokeUnitTest(instance, methods, "TestInitialize");

			// Invoke test methods
			InvokeUnitTest(instance, methods, "TestMethod", result);

			// Invoke Cleanup methods
			InvokeUnitTest(instance, methods, "TestCleanup");
		}

		private void InvokeUnitTest(object instance, MethodInfo[] methods, string attributeName, TestResult results = null)
		{
			// For example, "TestMethod" becomes "TestMethodAttribute", which is compared with the
			// attribute's short type name.
			if (!attributeName.EndsWith("Attribute"))
			{
				attributeName += "Attribute";
			}

			foreach (var methodInfo in methods)
			{
				if (!methodInfo.IsPublic || (methodInfo.ReturnType != typeof(void)))
				{
					continue;
				}

				List<object> customAttributes = new List<object>(methodInfo.GetCustomAttributes(false));
				// Comparing by short name accepts an IgnoreAttribute from any namespace.
				if (customAttributes.Find(elem => elem.GetType().Name == "IgnoreAttribute") != null)
				{
					continue; // Do not execute tests with the IgnoreAttribute
				}

				if (customAttributes.Find(elem => elem.GetType().Name == attributeName) == null)
				{
					continue; // method does not have the specified attribute.
				}

				Exception ex = null;
				try
				{
					// MethodInfo.Invoke wraps an exception thrown by the test in a
					// TargetInvocationException, so the inner exception's message is reported when
					// there is one.
					methodInfo.Invoke(instance, null);
				}
				catch (Exception e)
				{
					ex = e;
				}

				// Only the call for test methods passes a result, so failures in initialize and
				// cleanup methods are caught and discarded.
				if (results != null)
				{
					var result = new TestResult();
					result.Name = methodInfo.Name;
					if (ex == null)
					{
						result.Result = TestResult.ResultCode.Ok;
					}
					else
					{
						result.Result = TestResult.ResultCode.ExceptionOccurred;
						result.Message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
					}
					results.Children.Add(result);
				}
			}

			// Verify runs on the parent once, after all child results have been added.
			results?.Verify();
		}
	}
}
