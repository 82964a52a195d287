using Xunit;

public class OptimizedRandomAccessSetTests
{
    [Fact]
    public void RemoveKeepsEveryOtherItemReachable()
    {
        var set = new OptimizedRandomAccessSet<int>();
        Assert.True(set.Add(1));
        Assert.True(set.Add(2));
        Assert.True(set.Add(3));
        Assert.False(set.Add(2));

        Assert.True(set.Remove(1));   // the last item moves into the freed slot
        Assert.True(set.Remove(3));   // the moved item is still found by its new slot
        Assert.False(set.Remove(3));
        Assert.Equal(1, set.Count);
        Assert.Equal(2, set.GetElementAt(0));
        Assert.Equal(2, set.GetRandomElement(new System.Random(1)));
    }
}
