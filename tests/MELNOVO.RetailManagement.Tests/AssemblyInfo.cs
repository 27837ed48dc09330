// The sign-in tests read the stand-in's console, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
