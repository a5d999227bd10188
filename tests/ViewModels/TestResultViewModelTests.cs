/*
 * Adds a result entry whose tester type name matches no type, selects it and runs the
 * selected-item command. It then reads the entry back by its position to check the outcome and
 * message recorded for it.
 */
using Xunit;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Tests.ViewModels
{
    /// <summary>
    /// Running a listed tester class that cannot be created.
    /// </summary>
    public class TestResultViewModelTests
    {
        [Fact]
        public void ATesterThatCannotBeCreatedEndsAsAnErrorWithItsMessage()
        {
            var viewModel = new TestResultViewModel();
            var entry = new TestResultViewModel.TestResultEx
            {
                Name = "Missing",
                TesterTypeInformation = new TypeInformation { TypeName = "Tests.ViewModels.NoSuchTester" },
            };
            viewModel.Children.Add(entry);
            // The outcome is read back by position rather than through entry, so the check holds
            // whatever object the run leaves at that index.
            int index = viewModel.Children.IndexOf(entry);

            viewModel.SelectedItem = entry;
            viewModel.RunSelectedCommand.Execute(null);

            TestResult result = viewModel.Children[index];
            Assert.Equal(TestResult.ResultCode.ExceptionOccurred, result.Result);
            Assert.Contains("Tests.ViewModels.NoSuchTester", result.Message);
            Assert.DoesNotContain("Cannot load", result.Message);
        }
    }
}
