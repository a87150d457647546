// The plug-in and the stand-in keep global state (databases, the radio, the frame clock), so the
// tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
