using System.Collections.Generic;

namespace Draroro.Sage200.API.Testing
{
    public enum TestOutcome
    {
        PASS,
        FAIL,
        SKIPPED
    }

    public interface ITestSuite
    {
        string Name { get; }
        string Description { get; }
    }

    /// <summary>One end-to-end run: its steps in order and the dataset its suites share.</summary>
    public class TestRun
    {
        public List<TestStep> Steps { get; set; }
        public TestDataset Dataset { get; set; }

        public TestRun()
        {
            Steps = new List<TestStep>();
            Dataset = new TestDataset();
        }
    }
}
