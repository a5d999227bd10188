/*
 * Collects test classes, runs them by reflection and keeps one result tree per class in an
 * observable list that the view binds to. Classes come from two places: the attribute scan in
 * Populate, which the first read of Children triggers, and assemblies the user picks in LoadTests.
 * Both paths turn a TypesCollection into placeholder entries through BuildTestInfos. InternalRun
 * replaces each entry with a fresh TestResultEx whose Children hold one result per test method.
 * For system testers it calls the methods that return TestResult; for MS-style classes it calls
 * the attribute-marked void methods. SaveTestXml writes the current list to an XML file in the
 * user's Personal folder.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using Microsoft.Win32;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;

    public class TestResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Bound selection; RunSelectedCommand runs only the entry that is this same object,
        /// compared with ==.
        /// </summary>
        private TestResult selectedItem = null;
        /// <summary>
        /// One entry per test class in load order; runs replace entries in place by index, so
        /// positions stay stable and the view gets Replace notifications.
        /// </summary>
        private ObservableCollection<TestResultEx> items = new ObservableCollection<TestResultEx>();

        public TestResultViewModel()
        {
            // Both run commands share InternalRun; the flag limits the run to the selected entry.
            this.RunCommand = new RelayCommand(t => this.InternalRun(false));
            this.RunSelectedCommand = new RelayCommand(t => this.InternalRun(true));
            this.LoadTestsCommand = new RelayCommand(t => this.LoadTests());
            this.SaveTestXmlCommand = new RelayCommand(t => this.SaveTestXml());
        }

        public RelayCommand RunCommand { get; private set; }

        public RelayCommand RunSelectedCommand { get; private set; }

        public RelayCommand LoadTestsCommand { get; private set; }

        public RelayCommand SaveTestXmlCommand { get; private set; }

        public ObservableCollection<TestResultEx> Children
        {
            get
            {
                // Populates lazily on first read; if the scan finds no test classes the list stays
                // empty and every later read scans again.
                if (this.items.Count == 0)
                {
                    this.Populate();
                }

                return this.items;
            }
        }

        public TestResult SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        public void Populate()
        {
            // System testers are added first, then MS-style test classes, so on this path system
            // tests come before the others in the list.
            var list = this.BuildTestInfos(AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SystemTesterAttribute)), false);
            this.AddTests(list);
            list = this.BuildTestInfos(AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(MicrosoftTestClassAttribute)), true);
            this.AddTests(list);
        }

        private void LoadTests()
        {
            // show file dialog...
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Select a UnitTest dll";
            openFileDialog.Filter = "UnitTests Dll (*Tests.dll)|*Tests.dll|any Dll (*.dll)|*.dll";
            openFileDialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; null or false means the user cancelled, so
            // nothing is loaded.
            if (result == null || result.Value == false)
            {
                return;
            }

            // iterate selected Path and get a usable testdll
            TypesCollection msCollection = new TypesCollection();
            TypesCollection systemTestCollection = new TypesCollection();
            foreach (string filename in openFileDialog.FileNames)
            {
                if (File.Exists(filename))
                {
                    var assembly = Assembly.LoadFile(filename);
                    if (assembly == null)
                    {
                        return;
                    }

                    var name = Path.GetFileNameWithoutExtension(filename);
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var type in types)
                    {
                        // IsPublic is false for nested types, so only public top-level classes are
                        // considered.
                        if (type.IsPublic && type.IsClass == true)
                        {
                            object[] customAttributes = null;
                            try
                            {
                                // Attribute types that cannot be loaded throw here; such a class
                                // is skipped instead of ending the scan of the whole file.
                                customAttributes = type.GetCustomAttributes(false);
                            }
                            catch (TypeLoadException)
                            {
                                continue;
                            }

                            foreach (var customAttribute in customAttributes)
                            {
                                var attribute = customAttribute as Attribute;
                                if (attribute != null)
                                {
                                    // Attributes are matched by the end of their full type name
                                    // rather than by type, so a name such as
                                    // Some.Namespace.TestClassAttribute qualifies without this
                                    // code referencing its assembly.
                                    var attributeTypeName = attribute.GetType().ToString();
                                    if (attributeTypeName.EndsWith("MicrosoftTestClassAttribute") || attributeTypeName.EndsWith("TestClassAttribute"))
                                    {
                                        TypeInformation ti = new TypeInformation(type, name, false);
                                        msCollection.Add(ti);
                                    }
                                    else if (attributeTypeName.EndsWith("SystemTesterAttribute"))
                                    {
                                        TypeInformation ti = new TypeInformation(type, name, false);
                                        systemTestCollection.Add(ti);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // System testers are appended before MS-style classes, and both go after the entries
            // already listed.
            if (systemTestCollection.Count > 0)
            {
                var list = this.BuildTestInfos(systemTestCollection, false);
                this.AddTests(list);
            }

            if (msCollection.Count > 0)
            {
                var list = this.BuildTestInfos(msCollection, true);
                this.AddTests(list);
            }
        }

        private void AddTests(IEnumerable<TestResultEx> items)
        {
            foreach (var t in items)
            {
                this.items.Add(t);
            }
        }

        /// <summary>
        /// For each chosen entry, builds a new TestResultEx, creates the tester instance, gathers
        /// per-method results into its Children and writes it back at the same index. A class whose
        /// instance cannot be created ends as an entry carrying only a message. Otherwise its
        /// ElapsedTime covers all of its methods together.
        /// </summary>
        private void InternalRun(bool selectedOnly)
        {
            for (var i = 0; i < this.items.Count; i++)
            {
                if (selectedOnly == false || this.items[i] == this.selectedItem)
                {
                    // A fresh result object means a rerun starts with empty Children instead of
                    // appending to the previous run's results.
                    var result = new TestResultEx();
                    result.Result = TestResult.ResultCode.Running;
                    result.Name = this.items[i].Name;
                    result.IsMicrosoftTest = this.items[i].IsMicrosoftTest;
                    result.TesterTypeInformation = this.items[i].TesterTypeInformation;
                    object instance = null;

                    // try instantiate XXXTests object 
                    try
                    {
                        if (result.TesterTypeInformation != null)
                        {
                            instance = result.TesterTypeInformation.CreateInstance();
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Message = ex.Message;
                    }
                    finally
                    {
                        // Runs whether creation threw or returned null; in both cases the entry is
                        // replaced as an error, and the generic message is used only when creation gave none.
                        if (instance == null)
                        {
                            this.items[i] = result;
                            result.Result = TestResult.ResultCode.ExceptionOccurred;
                            if (string.IsNullOrEmpty(result.Message))
                            {
                                result.Message = "Cannot load " + result.TesterTypeInformation.TypeName;
                            }
                        }
                    }

                    if (instance != null)
                    {
                        // instantiate XXXTests object ok --> get Methods
                        var stopwatchTest = Stopwatch.StartNew();

                        // Getting public methods
                        MethodInfo[] typeMethodsArray = instance.GetType().GetMethods();
                        if (this.items[i].IsMicrosoftTest)
                        {
                            InvokeMsUnitTest(instance, typeMethodsArray, result);
                        }
                        else
                        {
                            // Any method whose name contains RunAllTests is skipped even when it
                            // has the test signature.
                            foreach (MethodInfo methodInfo in typeMethodsArray)
                            {
                                // looking for methods returning TestResult without any parameters (tests)
                                if (methodInfo.IsPublic && methodInfo.ReturnType == typeof(TestResult) && !methodInfo.Name.Contains("RunAllTests") && methodInfo.GetParameters().Length == 0)
                                {
                                    var stopwatchTestcase = Stopwatch.StartNew();
                                    TestResult methodResult = null;
                                    try
                                    {
                                        // A method that returns null still produces a row, because
                                        // the ?? supplies a default TestResult.
                                        methodResult = methodInfo.Invoke(instance, null) as TestResult ?? new TestResult();
                                    }
                                    catch (Exception ex)
                                    {
                                        methodResult = new TestResult();
                                        methodResult.Result = TestResult.ResultCode.ExceptionOccurred;
                                        // Invoke wraps an exception thrown by the test in a
                                        // TargetInvocationException, so the inner exception's
                                        // message is the test's own and is preferred.
                                        methodResult.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                                    }
                                    stopwatchTestcase.Stop();
                                    // A duration the test measured itself is kept; only a zero
                                    // ElapsedTime is filled from the stopwatch, which also
                                    // includes the invocation overhead.
                                    if (methodResult.ElapsedTime.Ticks == 0)
                                    {
                                        methodResult.ElapsedTime = stopwatchTestcase.Elapsed;
                                    }

                                    result.Children.Add(methodResult);
                                }
                            }
                        }

                        stopwatchTest.Stop();
                        result.ElapsedTime = stopwatchTest.Elapsed;
                        if (result.Result == TestResult.ResultCode.Running)
                        {
                            // set running to Success if nothing has happended
                            result.Result = TestResult.ResultCode.Ok;
                        }

                        // if Failed or Error --> set parents
                        result.Verify();
                        result.IsMicrosoftTest = this.items[i].IsMicrosoftTest;

                        // Writing back by index raises a Replace notification, so the view shows
                        // the new result tree.
                        this.items[i] = result;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize methods run once before all test methods and cleanup methods once after them,
        /// not around each test; only the TestMethod pass records results.
        /// </summary>
        private void InvokeMsUnitTest(object instance, MethodInfo[] methods, TestResult result)
        {
            // look for [TestInitialize] 
            InvokeUnitTest(instance, methods, "TestInitialize");

            // look for [TestMethod]
            InvokeUnitTest(instance, methods, "TestMethod", result);

            // look for [TestCleanup] 
            InvokeUnitTest(instance, methods, "TestCleanup");
        }

        private void InvokeUnitTest(object instance, MethodInfo[] methods, string attributeName, TestResult results = null)
        {
            // Accepts short names: TestMethod becomes TestMethodAttribute, which is then compared
            // with the attribute's type Name without its namespace.
            if (attributeName.EndsWith("Attribute") == false)
            {
                attributeName += "Attribute";
            }

            foreach (MethodInfo methodInfo in methods)
            {
                // filter by signature: public void methods
                if (methodInfo.IsPublic && methodInfo.ReturnType == typeof(void))
                {
                    // Is marked with the attribute?
                    var attributes = new List<object>(methodInfo.GetCustomAttributes(false));

                    // ignore Ignored Tests
                    if (attributes.Find(elem => elem.GetType().Name == "IgnoreAttribute") != null)
                    {
                        // An ignored method is neither run nor reported, even when it also carries
                        // the requested attribute.
                        continue;
                    }

                    if (attributes.Find(elem => elem.GetType().Name == attributeName) != null)
                    {
                        Exception error = null;
                        try
                        {
                            // Exceptions are caught per method, so one failing method does not
                            // stop the rest; for the initialize and cleanup passes, which pass no
                            // results, the exception is dropped.
                            methodInfo.Invoke(instance, null);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }

                        if (results != null)
                        {
                            var ev = new TestResultEx();
                            ev.Name = methodInfo.Name;
                            if (error == null)
                            {
                                ev.Result = TestResult.ResultCode.Ok;
                            }
                            else
                            {
                                ev.Result = TestResult.ResultCode.ExceptionOccurred;
                                ev.Message = error.InnerException == null ? error.Message : error.InnerException.Message;
                            }

                            results.Children.Add(ev);
                        }
                    }
                }
            }

            if (results != null)
            {
                // Verify runs once, after all child rows have been added.
                results.Verify();
            }
        }

        private void SaveTestXml()
        {
            // One root element holds a TestResult child per list entry, and each child is filled
            // by that entry's SaveToXml.
            var storage = new XStorage("TestResult");
            // Reading Children may first populate the list if it is still empty.
            foreach (var testResult in this.Children)
            {
                var testElement = storage.AddElement("TestResult");
                testResult.SaveToXml(testElement);
            }

            // The file name carries only the day, so saving again on the same day overwrites the
            // earlier file through FileMode.Create.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TestResult_" + DateTime.Now.ToString("yyyyMMdd") + ".xml");

            using (var stream = new FileStream(path, FileMode.Create))
            {
                storage.SaveFormatted(stream);
            }

            MessageBox.Show(string.Format("XML saved to file {0}", path));
        }

        /// <summary>
        /// Interpretiert die "aufbereitete" Liste mit Type-Informations, die aus den zu analysierenden Assemblies ermittelt wurden:
        /// Erzeugt TestResultEx-Objekte für die Liste die im ViewModel für die Tests verwendet wird.
        /// </summary>
        private List<TestResultEx> BuildTestInfos(TypesCollection infoCollection, bool isMsTest)
        {
            var result = new List<TestResultEx>();
            foreach (var ti in infoCollection.Values)
            {
                TestResultEx item = new TestResultEx();
                item.IsMicrosoftTest = isMsTest;
                // Every placeholder starts as Running until InternalRun replaces it with a real
                // result.
                item.Result = TestResult.ResultCode.Running;
                item.Name = ti.TypeName;
                item.TesterTypeInformation = ti;
                result.Add(item);
            }

            return result;
        }

        public class TestResultEx : TestResult
        {
            /// <summary>
            /// Holds the type to instantiate, so InternalRun can recreate the tester from the list
            /// entry alone.
            /// </summary>
            public TypeInformation TesterTypeInformation { get; set; }
        }
    }
}
