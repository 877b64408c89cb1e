using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ShuffleBagTests
{
	[Fact]
	public void EachItemComesOutOncePerRound()
	{
		ShuffleBag<string> bag = new ShuffleBag<string>();
		bag.Add("a");
		bag.Add("b", 2);
		bag.Add("c");
		for (int round = 0; round < 5; round++) {
			List<string> drawn = new List<string>();
			for (int i = 0; i < bag.Count; i++) {
				drawn.Add(bag.NextItem());
			}
			Assert.Equal(new[] { "a", "b", "b", "c" }, drawn.OrderBy(s => s));
		}
	}
}
