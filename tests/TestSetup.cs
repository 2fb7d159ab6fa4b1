using Xunit;

// The parts share one profile, one registry key and the data files of the app folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
