// The program keeps its state in statics (Constants.Paths, ApplicationModel.Instance, Settings):
// tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
