/*
 * Round-trips low-level protocols and task lists through XML strings. Each test builds an object
 * in memory, writes it with GetXmlString under a root name, and reads it into a fresh instance
 * with LoadFromXmlString. The checks then run on the loaded copy only.
 */
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Protocol = Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocol;

namespace Tests.AcquisitionEngine
{
    /// <summary>
    /// Low-level protocols and their task lists travel as XML: what is read back holds the same
    /// commands and the same tree as what was written.
    /// </summary>
    public class LowLevelProtocolXmlTests
    {
        [Fact]
        public void AReadProtocolKeepsTheCommandsOfItsMainSequence()
        {
            var protocol = new Protocol("Test", "TestRun");
            protocol.MainSequence.Commands.Add(new LowLevelProtocolWaitCommand("Test", "wait", true, 5));

            var loaded = new Protocol().LoadFromXmlString(protocol.GetXmlString("Protocol"));

            // The test adds no subroutine itself, yet exactly one is expected on the loaded
            // protocol.
            Assert.Single(loaded.SubRoutines);
            Assert.Single(loaded.MainSequence.Commands);
            // The one wait command must come back as one command of the same runtime type, so the
            // command's type is written along with it.
            Assert.IsType<LowLevelProtocolWaitCommand>(loaded.MainSequence.Commands[0]);
        }

        [Fact]
        public void AReadTaskListKeepsTheTasksOfItsNestedList()
        {
            var nested = new LowLevelProtocolTaskList("Nested", "Test");
            nested.CreateNewTask("wait", LowLevelProtocolTask.LowLevelProtocolTaskType.WaitUntilActionHasFinished,
                LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal, LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                new LowLevelProtocolWaitCommand("Test", "wait", true, 5));
            var list = new LowLevelProtocolTaskList("Outer", "Test");
            list.Tasks.Add(nested);

            var loaded = new LowLevelProtocolTaskList().LoadFromXmlString(list.GetXmlString("TaskList"));

            // The outer list must hold one child that is still a task list rather than a flattened
            // task, and the nested task's name shows that the inner level survived.
            var loadedNested = Assert.IsType<LowLevelProtocolTaskList>(Assert.Single(loaded.Tasks));
            Assert.Equal("wait", Assert.Single(loadedNested.Tasks).Name);
            // GetCommands(true) is expected to find the single wait command held two levels down,
            // through the nested list.
            Assert.Single(loaded.GetCommands(true));
        }
    }
}
