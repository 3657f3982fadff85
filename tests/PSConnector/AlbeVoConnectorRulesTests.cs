/*
 * Checks AlbeVoConnector's static rules against fixed data: endpoint normalising, field lookup by
 * case-insensitive name and exact type, splitting old and new task-code lists under a topic
 * filter, and joining rule-violation texts.
 */
using System.Collections.Generic;
using PSConnector.AlbeVo;
using PSConnector.AlbeVoSecureService;
using Xunit;

namespace Tests.PSConnector
{
    public class AlbeVoConnectorRulesTests
    {
        [Theory]
        [InlineData("server/albevo", "http://server/albevo")]
        [InlineData("//server/albevo", "http://server/albevo")]
        [InlineData("http://server/albevo///", "http://server/albevo")]
        [InlineData("https://server/albevo/webservices/psteamsecureservice.svc", "https://server/albevo")]
        public void EndPoint_IsNormalised(string given, string expected)
        {
            // In every case the scheme is kept, or http is added, and surplus slashes and the
            // service path are cut. IsSameEndpoint must also accept the host and path without a
            // scheme.
            var connector = new AlbeVoConnector(given, "u", "p");
            Assert.Equal(expected, connector.EndPoint);
            Assert.True(connector.IsSameEndpoint(expected.Replace("https://", "").Replace("http://", "")));
        }

        [Fact]
        public void GetFieldValue_MatchesNameIgnoringCaseAndTypeExactly()
        {
            var fields = new[]
            {
                new Field { Name = "TaskCode", Val = "item#1" },
                new Field { Name = "Status", Val = (byte)3 },
                new Field { Name = "Title", Val = 5 },
            };

            Assert.Equal("item#1", AlbeVoConnector.GetFieldValue<string>(fields, "taskcode"));
            Assert.Equal((byte)3, AlbeVoConnector.GetFieldValue(fields, "STATUS"));
            // "Title" holds the int 5, so a string lookup gives null, because the type must match
            // exactly and no conversion is made.
            Assert.Null(AlbeVoConnector.GetFieldValue<string>(fields, "Title"));
            // The name-array overload passes over the absent "name" and matches "title".
            Assert.Equal(5, AlbeVoConnector.GetFieldValue<int>(fields, new[] { "name", "title" }));
            Assert.False(AlbeVoConnector.IsEnabled(fields));
        }

        [Fact]
        public void SplitLists_SplitsNewAndRemovedCodesWithinTheFilter()
        {
            var oldList = new List<string> { "cad#1", "scan#2", "cam#3" };
            var newList = new List<string> { "CAD#1", "scan#4", "other#5" };

            // Only cad and scan codes count here. CAD#1 equals cad#1 ignoring case, so it is
            // neither added nor removed, and cam#3 and other#5 fall outside the filter.
            AlbeVoConnector.SplitLists(oldList, newList, out List<string> add, out List<string> remove, new[] { "cad", "scan" });
            Assert.Equal(new[] { "scan#4" }, add);
            Assert.Equal(new[] { "scan#2" }, remove);

            AlbeVoConnector.SplitLists(oldList, newList, out add, out remove, null);
            Assert.Equal(new[] { "scan#4", "other#5" }, add);
            Assert.Equal(new[] { "scan#2", "cam#3" }, remove);

            AlbeVoConnector.SplitLists(oldList, new List<string>(), out add, out remove, null);
            Assert.Equal(oldList, add);
            Assert.Empty(remove);
        }

        [Fact]
        public void GetErrors_JoinsViolationTexts()
        {
            // Texts from an array under "RuleViolations" are joined with '\n', a single
            // "Violation" string stands alone, and without such a field the result is empty.
            Assert.Equal("a\nb", AlbeVoConnector.GetErrors(new[] { new Field { Name = "x", Val = 1 }, new Field { Name = "RuleViolations", Val = new[] { "a", "b" } } }));
            Assert.Equal("bad", AlbeVoConnector.GetErrors(new[] { new Field { Name = "Violation", Val = "bad" } }));
            Assert.Equal(string.Empty, AlbeVoConnector.GetErrors(new[] { new Field { Name = "taskCode", Val = "a#1" } }));
        }
    }
}
