// The app has one UI loop, one language and one data folder per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
