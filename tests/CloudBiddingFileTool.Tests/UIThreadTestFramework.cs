using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("CloudBiddingFileTool.Tests.UIThreadTestFramework", "CloudBiddingFileTool.Tests")]

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// Runs every test, fixture and await on one thread with a Windows Forms message loop, as the
    /// program runs its windows and its task queue's progress and completions; without it a test
    /// goes on on whichever pool thread an await resumes on, and windows of several threads share
    /// the X connection.
    /// </summary>
    public sealed class UIThreadTestFramework : XunitTestFramework
    {
        public UIThreadTestFramework(IMessageSink messageSink) : base(messageSink) { }

        protected override ITestFrameworkExecutor CreateExecutor(AssemblyName assemblyName) =>
            new Executor(assemblyName, SourceInformationProvider, DiagnosticMessageSink);

        sealed class Executor : XunitTestFrameworkExecutor
        {
            public Executor(AssemblyName assemblyName, ISourceInformationProvider sourceInformationProvider, IMessageSink diagnosticMessageSink)
                : base(assemblyName, sourceInformationProvider, diagnosticMessageSink) { }

            protected override void RunTestCases(IEnumerable<IXunitTestCase> testCases, IMessageSink executionMessageSink, ITestFrameworkExecutionOptions executionOptions)
            {
                var ui = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    using (var runner = new XunitTestAssemblyRunner(TestAssembly, testCases, DiagnosticMessageSink, executionMessageSink, executionOptions))
                    {
                        var run = runner.RunAsync();
                        ServerFixture.Pump(() => run.IsCompleted, int.MaxValue);
                    }
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // The runner unloads the test domain once the last result is in; the thread must have left its loop by then.
                ui.Join();
            }
        }
    }
}
