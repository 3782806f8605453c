using Xunit;

// the WinForms tests share one Xvfb display and the tool's settings: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
