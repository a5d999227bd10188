using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Globalization;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Diagnostics
{
    [System.Diagnostics.DebuggerDisplay("{Name} {Message} {Result}")]
    public class TestResult : IXPersistable
    {
        #region enums

        /// <summary>
        /// Ok is the first member and so the default value: a new TestResult starts as Ok, and
        /// NotStarted must be set explicitly.
        /// </summary>
        public enum ResultCode
        {
            Ok,
            Fail,
            PartialFail,
            ExceptionOccurred,
            NotStarted,
            Skipped,
            /// <summary>A test that has been started and has not yet ended.</summary>
            Running,
            /// <summary>The names the test view model uses: Success for <see cref="Ok"/>, Error for <see cref="ExceptionOccurred"/>.</summary>
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created on first access, so Children is never null.
        /// </summary>
        private Collection<TestResult> children;
        #endregion

        #region constructors
        public TestResult()
        {
        }

        /// <summary>Test result.</summary>
        /// <param name="name">Name of test.</param>
        public TestResult(string name)
        {
            Name = name;
        }

        /// <summary>Test result.</summary>
        /// <param name="name">Name of test.</param>
        /// <param name="description">Description of Test</param>
        public TestResult(string name, string description)
        {
            Name = name;
            Description = description;
        }

        #endregion

        #region Properties

        public string Name
        {
            get;
            set;
        }

        public string Group
        {
            get;
            set;
        }

        public string UniqueId
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>Status of result.</summary>
        public string Message
        {
            get;
            set;
        }

        public long Checksum
        {
            get;
            set;
        }

        public long ExpectedChecksum
        {
            get;
            set;
        }

        /// <summary>
        /// Time taken to execute the test.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Expected time taken to execute the test.
        /// </summary>
        public TimeSpan ExpectedElapsedTime
        {
            get;
            set;
        }

        /// <summary>
        /// The amount of memory used by the test in bytes.
        /// </summary>
        public long MemoryUsage
        {
            get;
            set;
        }
        
        /// <summary>
        /// The expected amount of memory used by the test in bytes.
        /// </summary>
        public long ExpectedMemoryUsage
        {
            get;
            set;
        }

        /// <summary>Result of test.</summary>
        public ResultCode Result
        {
            get;
            set;
        }

        public Exception LastError
        {
            get;
            set;
        }

        /// <summary>
        /// PartialFail does not count as success.
        /// </summary>
        public bool Succeeded
        {
            get
            {
                return (Result == ResultCode.Ok);
            }
        }

        public Collection<TestResult> Children
        {
            get
            {
                if (children == null)
                {
                    children = new Collection<TestResult>();
                }

                return children;
            }
        }

        /// <summary>
        /// Returns the time ratio, expected elapsed time / elapsed time
        /// 
        /// 100% means the test was executed in the same time as expected
        /// less than 100% the test was slower than expected
        /// more than 100% the test was faster than expected
        /// 
        /// </summary>
        /// <returns></returns>
        public string Ratio
        {
            get
            {
                // Both times must be positive, which avoids dividing by zero. Example: 50 ms
                // expected and 200 ms elapsed gives "25%". The number separators follow the
                // current culture.
                if (ElapsedTime.TotalMilliseconds > 0 && ExpectedElapsedTime.TotalMilliseconds > 0)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:N0}%",
                        ((ExpectedElapsedTime.TotalMilliseconds / ElapsedTime.TotalMilliseconds) * 100));
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the test result as a string
        /// </summary>
        public string Xml
        {
            get
            {
                return XPersistableExtensions.GetXmlString(this, "TestResult");
            }
        }

        public bool IsMicrosoftTest
        {
            get;
            set;
        }

        /// <summary>
        /// Sets and gets the type information of the tester class that was passed to the test runner
        /// </summary>
        public TypeInformation TesterTypeInformation
        {
            get;
            set;
        }

        #endregion

        #region methods

        /// <summary>
        /// This method runs a group of test and collects the results into one single result
        /// </summary>
        /// <param name="name"></param>
        /// <param name="methods"></param>
        /// <returns></returns>
        static public TestResult RunMany(string name, params Func<TestResult>[] methods)
        {
            TestResult result = new TestResult(name);
            // Methods run in order on the calling thread. An exception from one propagates, and no
            // result is returned.
            foreach (Func<TestResult> method in methods)
            {
                result.Children.Add(method.Invoke());
            }

            result.Verify();
            return result;
        }

        /// <summary>This method sets test to fail.</summary>
        /// <param name="message">Message.</param>
        public void Fail(string message)
        {
            this.Message = message;
            this.Result = ResultCode.Fail;
        }

        /// <summary>This method sets test to success.</summary>
        /// <param name="message">Message.</param>
        public void Succeed(string message)
        {
            this.Message = message;
            this.Result = ResultCode.Ok;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3:N1} ms", Name, Message, Result, ElapsedTime.TotalMilliseconds);
        }

        /// <summary>
        /// A result with children has its Result overwritten by the roll-up. Any non-Ok child makes
        /// it PartialFail, and no Ok child makes it Fail. For example, Ok+Fail gives PartialFail,
        /// Fail+Fail gives Fail, and only null children give Fail. With all children Ok, it keeps
        /// its own Result. Skipped children count as non-Ok.
        /// </summary>
        public void Verify()
        {
            // NotStarted, including unknown codes loaded from XML, becomes Ok.
            if (Result == ResultCode.NotStarted)
            {
                Result = ResultCode.Ok;
            }
            bool childrenPass = false;
            if (Children != null && Children.Count > 0)
            {
                foreach (TestResult one in Children)
                {
                    if (one != null)
                    {
                        one.Verify();
                        childrenPass = childrenPass || (one.Result == ResultCode.Ok);
                        if (one.Result != ResultCode.Ok)
                        {
                            Result = ResultCode.PartialFail;
                        }
                    }
                }
                if (!childrenPass)
                {
                    // No child test passed so set result to fail
                    Result = ResultCode.Fail;
                }
            }
            else 
            {
                // A checksum can be "empty" and still succeed
                if (Succeeded && ExpectedChecksum != 0 && ExpectedChecksum!=Checksum)
                {
                    Message = "Checksum error";
                    Result = ResultCode.Fail;
                }
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            // Each value falls back to its current one when the element is absent.
            Name = st.GetElementValue("Name", Name);
            Group = st.GetElementValue("Group", Group);
            UniqueId = st.GetElementValue("UniqueId", UniqueId);
            Description = st.GetElementValue("Description", Description);
            Message = st.GetElementValue("Message", Message);
            Checksum = st.GetElementValue("Checksum", Checksum);
            ExpectedChecksum = st.GetElementValue("ExpectedChecksum", ExpectedChecksum);
            ElapsedTime = TimeSpan.FromTicks(st.GetElementValue("ElapsedTime", ElapsedTime.Ticks));
            ExpectedElapsedTime = TimeSpan.FromTicks(st.GetElementValue("ExpectedElapsedTime", ExpectedElapsedTime.Ticks));
            MemoryUsage = st.GetElementValue("MemoryUsage", MemoryUsage);
            ExpectedMemoryUsage = st.GetElementValue("ExpectedMemoryUsage", ExpectedMemoryUsage);
            // A missing Result is read as Ok. Any unrecognised text becomes
            // NotStarted.
            string resultText = st.GetElementValue("Result", "Ok");
            Result = ResultCodeFromString(resultText);

            // Loaded children are appended to any children the instance already has.
            if (st.GetElement("Children") is IXStorage storage)
            {
                foreach (IXStorage one in storage.GetElements("TestResult"))
                {
                    TestResult test = new TestResult();
                    one.LoadElementData(test);
                    Children.Add(test);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Clears existing nodes, so saving into the same storage twice does not duplicate
            // elements.
            st.RemoveNodes();
            st.SetElementValue("Name", Name);
            st.SetElementValue("Group", Group);
            st.SetElementValue("UniqueId", UniqueId);
            st.SetElementValue("Description", Description);
            st.SetElementValue("Message", Message);
            st.SetElementValue("Checksum", Checksum);
            st.SetElementValue("ExpectedChecksum", ExpectedChecksum);

            // The standard lib tick count has 100 ns resolution.
            // Since most tests elapsed time is below these we must use more than 10 digits to store this time
            st.SetElementValue("ElapsedTime", ElapsedTime.Ticks);
            st.SetElementValue("ExpectedElapsedTime", ExpectedElapsedTime.Ticks);
            st.SetElementValue("MemoryUsage", MemoryUsage);
            st.SetElementValue("ExpectedMemoryUsage", ExpectedMemoryUsage);
            st.SetElementValue("Result", StringFromResultCode(Result));
            // Only the message is written, and LoadFromXml never reads it back. IsMicrosoftTest
            // and TesterTypeInformation are not persisted at all.
            if (LastError != null)
            {
                st.SetElementValue("LastError.Message", LastError.Message);
            }

            // No Children element is written when the list is empty.
            if (Children.Count > 0)
            {
                IXStorage stChildren = st.AddElement("Children");
                foreach (TestResult one in Children)
                {
                    stChildren.SaveAddElementData("TestResult", one);
                }
            }
        }

        /// <summary>This method converts string to result code.</summary>
        /// <param name="code">Text to parse.</param>
        /// <returns>Result code.</returns>
        private static ResultCode ResultCodeFromString(string code)
        {
            switch (code)
            {
                case "Ok": return ResultCode.Ok;
                case "Fail": return ResultCode.Fail;
                case "ExceptionOccurred": return ResultCode.ExceptionOccurred;
                case "PartialFail": return ResultCode.PartialFail;
                case "Skipped": return ResultCode.Skipped;
                default: return ResultCode.NotStarted;
            }
        }

        /// <summary>This method converts result code to text.</summary>
        /// <param name="code">Result code.</param>
        /// <returns>Test resut.</returns>
        private static string StringFromResultCode(ResultCode code)
        {
            switch (code)
            {
                case ResultCode.Ok: return "Ok";
                case ResultCode.Fail: return "Fail";
                case ResultCode.PartialFail: return "PartialFail";
                case ResultCode.ExceptionOccurred: return "ExceptionOccurred";
                case ResultCode.Skipped: return "Skipped";
                // NotStarted is written as "NotStarted". After loading, Verify
                // turns that into Ok.
                default: return "NotStarted";
            }
        }

        #endregion
    }
}
