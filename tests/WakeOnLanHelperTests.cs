using System;
using WakeOnLan;
using Xunit;

namespace Tests
{
	public class WakeOnLanHelperTests
	{
		[Fact]
		public void ValidateMacAddressIgnoresSeparatorsAndNeedsTwelveHexDigits()
		{
			Assert.True(WakeOnLanHelper.ValidateMacAddress("00:11:22:aa:bb:cc"));
			Assert.True(WakeOnLanHelper.ValidateMacAddress("0011.22AA.BBCC"));
			Assert.False(WakeOnLanHelper.ValidateMacAddress("00-11-22-AA-BB"));
		}
	}
}
