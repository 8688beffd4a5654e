/*
 * Builds a game configuration from the test data's defaults file and, by reflection over every
 * public instance field of Collections, checks that each is set and, when enumerable, holds at
 * least one item; the configuration's data must be set too.
 */
using System.Collections;
using System.Reflection;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using Xunit;

namespace Bathyscapher.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void DefaultsFillEveryCollection()
        {
            var configuration = new GameConfiguration(TestData.Text("RENRIREN/defaults.json"));

            foreach (var field in typeof(Collections).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = field.GetValue(configuration.collections);
                Assert.True(value != null, field.Name);
                // Fields that are not enumerable only need to be non-null.
                if (value is IEnumerable items)
                {
                    Assert.True(items.GetEnumerator().MoveNext(), field.Name + " is empty");
                }
            }
            Assert.NotNull(configuration.data);
        }
    }
}
