/*
 * Checks that Helper.GetConfigValue finds a setting by name inside nested groups and gives null
 * for an absent name. The assembly attribute runs all test classes one after another, since many
 * of them change shared settings, the registry and the download semaphore.
 */
using CymeLio;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadaVel.Matrix.Tests
{
    public class HelperTests
    {
        [Fact]
        public void GetConfigValueFindsANestedSettingAndNullForAMissingOne()
        {
            JObject config = JObject.Parse("{'main':{'capturesettings':{'aperture':{'value':'5.6','choices':['4','5.6']}}}}");

            Assert.Equal("5.6", (string)Helper.GetConfigValue(config, "aperture")["value"]);
            Assert.Null(Helper.GetConfigValue(config, "f-number"));
        }
    }
}
