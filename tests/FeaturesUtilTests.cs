/*
 * Checks the extension methods and static helpers of the features utility library: sorting lists
 * by named properties, building and cleaning strings, converting values and looking up types by
 * reflection, and SharePoint helpers for web properties, feature activation and farm properties.
 * Only the last test needs the test farm and calls TestFarm.Open; the others work on plain
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;
using Zensalix.SharePoint.Administration;
using Zensalix.SharePoint.Features.Util;
using SPUtils = Zensalix.SharePoint.Features.Util.SPUtils;

namespace Zensalix.Tests
{
    /// <summary>Zensalix.SharePoint.Features' utility library.</summary>
    public class FeaturesUtilTests
    {
        /// <summary>
        /// Age is nullable so that sorting can be checked with a missing value.
        /// </summary>
        private class Person
        {
            public string Name { get; set; }
            public int? Age { get; set; }
        }

        [Fact]
        public void SortOrdersByEachPropertyInTurnWithNullsFirst()
        {
            var people = new List<Person> { new Person { Name = "b", Age = 2 }, new Person { Name = "a", Age = 2 }, new Person { Name = "c" } };
            // Sort orders the list in place and returns the same instance; false means ascending.
            // c has no Age and sorts first, then the two with Age 2 tie and fall back to Name,
            // giving a before b.
            Assert.Same(people, people.Sort(false, "Age", "Name"));
            Assert.Equal(new[] { "c", "a", "b" }, people.Select(p => p.Name));

            var list = new ArrayList(people);
            // A non-generic ArrayList is sorted too; true means descending by Name, so c, b, a.
            list.Sort(true, "Name");
            Assert.Equal(new[] { "c", "b", "a" }, list.Cast<Person>().Select(p => p.Name));

            // Where yields b and a (Age 2), a plain sequence rather than a list; the sorted
            // result, read through Cast, is b then a in descending order.
            var copy = people.Where(p => p.Age == 2).Sort(true, "Name");
            Assert.Equal(new[] { "b", "a" }, copy.Cast<Person>().Select(p => p.Name));
        }

        [Fact]
        public void StringUtilitiesDelimitReplaceAndTruncate()
        {
            Assert.Equal("[a][b]", StringUtils.Delimit(new[] { "a", "b" }, "[", "]"));
            // A null item renders as empty text between separators.
            Assert.Equal("1, , 3", StringUtils.Delimit(new object[] { 1, null, 3 }.Where(o => true), ", "));
            // The format "{{{0}}}" turns each key into a brace-wrapped token, so "to" replaces
            // "{to}" with "Ann".
            Assert.Equal("Hi Ann, from Bo", StringUtils.ReplaceStrings("Hi {to}, from {from}", new Hashtable { { "to", "Ann" }, { "from", "Bo" } }, "{{{0}}}"));
            // The evaluator runs once per match: 1 becomes "-2-" and 3 becomes "-4-", giving
            // "a-2-b-4-" before TrimEnd drops the last dash.
            Assert.Equal("a-2-b-4", StringUtils.Replace("a1b3", new Regex(@"\d"), m => "-" + (int.Parse(m.Value) + 1) + "-").TrimEnd('-'));
            Assert.Equal("5551234", StringUtils.StripNonNumeric("(555) 12-34"));
            // The script body is dropped along with all tags, entities are decoded, &bull; shows
            // as an asterisk, and the line break with &nbsp; ends up as one trailing space.
            Assert.Equal("Tom & Jerry * \"fun\" ", StringUtils.ConvertHtmlToPlainText("<p>Tom &amp; Jerry</p>&bull;<script>x()</script>&quot;fun&quot;\r\n&nbsp;"));
            // With a limit of 14, the 19-character text is cut at a word boundary and "..."
            // appended; with a limit of 19 it is returned unchanged.
            Assert.Equal("The quick...", StringUtils.TruncateText("The quick brown fox", 14, true, true));
            Assert.Equal("The quick brown fox", StringUtils.TruncateText("The quick brown fox", 19, true, true));
            Assert.True(StringUtils.NullSafeEquals(null, null));
            Assert.False(StringUtils.NullSafeEquals("a", "A"));
            Assert.True(StringUtils.NullSafeEquals("a", "A", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void TypeAndObjectUtilitiesConvertAndCompare()
        {
            Assert.Null(TypeUtils.ChangeType(null, typeof(int?)));
            Assert.Equal(42, TypeUtils.ChangeType("42", typeof(int?)));
            // The numeric string is converted to the enum value 5, which is Friday.
            Assert.Equal(DayOfWeek.Friday, TypeUtils.ChangeType("5", typeof(DayOfWeek)));
            Assert.Equal(0, typeof(int).GetDefaultValue());
            Assert.Null(typeof(string).GetDefaultValue());
            Assert.True(TypeUtils.IsNullOrEmpty(DBNull.Value));
            // The property is found even though the name differs in case.
            Assert.Equal("Name", typeof(Person).GetPublicInstanceProperty("name").Name);
            Assert.Equal("Description", typeof(DescribedAttribute).GetFirstCustomAttribute<DescriptionAttribute>(false).Description);

            // Is tests whether the value equals any of the arguments; a null string equals none of
            // them.
            Assert.True(3.Is(1, 2, 3));
            Assert.False(((string)null).Is("a"));
            Assert.True(ObjectUtils.NullSafeEquals((int?)null, null));
            Assert.False(ObjectUtils.NullSafeEquals("a", null));
        }

        [Description("Description")]
        private class DescribedAttribute
        {
        }

        [Fact]
        public void SharePointUtilitiesKeepPropertiesAndFeatures()
        {
            TestFarm.Open();
            var web = new SPSite("http://127.0.0.1:8080/projects").OpenWeb();
            web.AddPropertyAndUpdate("zensalix.color", "Blue");
            // A new SPSite reads the value back, showing that it was saved and not just set on
            // this object.
            Assert.Equal("Blue", new SPSite("http://127.0.0.1:8080/projects").OpenWeb().GetPropertyValue("zensalix.color"));
            web.RemovePropertyAndUpdate("zensalix.color");
            Assert.Null(new SPSite("http://127.0.0.1:8080/projects").OpenWeb().GetPropertyValue("zensalix.color"));

            web.Features.EnsureActivated(Config.CentralAdminCustomActionsFeatureID);
            // Calling EnsureActivated a second time on an already active feature must not throw.
            web.Features.EnsureActivated(Config.CentralAdminCustomActionsFeatureID);
            Assert.True(web.Features.IsActivated(Config.CentralAdminCustomActionsFeatureID));
            Assert.False(web.IsCentralAdmin());
            Assert.True(SPAdministrationWebApplication.Local.Sites.First().RootWeb.IsCentralAdmin());
            // The farm property comes from the test farm's data, where it is set to Sample.
            Assert.Equal("Sample", SPUtils.GetFarmProperty("zensalix.environment"));
        }
    }
}
