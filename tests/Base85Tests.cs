using ZALVATIA;
using Xunit;

public class Base85Tests
{
	[Theory]
	[InlineData(new byte[] { 0, 1, 2, 3, 250, 251, 252, 253 })]
	[InlineData(new byte[] { 255, 0, 7 })]
	public void DecodeGivesBackWhatEncodeTookWholeAndPartialGroups(byte[] data)
	{
		Assert.Equal(data, Base85.Decode(Base85.Encode(data)));
	}
}
