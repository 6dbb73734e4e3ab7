using Xunit;

// Tests share the working directory and static state (template list, undo history).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
