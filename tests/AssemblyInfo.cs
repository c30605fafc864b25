using Xunit;

// The frame stand-in listens on fixed ports and DeviceManager is one instance per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
