/*
 * Checks the fetch query model in both directions. Objects built in code are serialized by
 * FetchStatement.ToString to exact XML, and that XML is parsed back with FetchStatement.FromXml
 * and must serialize identically. Condition values must be written the same way under any thread
 * culture. Parsing must reject an entity or a link entity that has no name.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using Ralviro.Crm.Fetch;
using Xunit;

namespace Ralviro.Tests
{
    public class FetchTests
    {
        /// <summary>
        /// Builds a condition with the given operator and appends the values in order. Passing no
        /// values is allowed, as for the null operator, and several values feed list operators such
        /// as in.
        /// </summary>
        private static FetchCondition Condition(string attribute, FetchConditionOperator op, params object[] values)
        {
            var condition = new FetchCondition(attribute) { ConditionOperator = op };
            condition.Values.AddRange(values);
            return condition;
        }

        [Fact]
        public void BuildsAQueryAndReadsItBack()
        {
            var entity = new FetchEntity("account");
            entity.Columns = new FetchColumnSet(new[] { "accountid", "name" }) { Aggregate = FetchAggregate.Count, Alias = "total" };
            // The second argument true comes out as descending="true" in the order element.
            entity.Orders.Add(new FetchOrder("name", true));
            var filter = new FetchFilter(FetchFilterType.Or);
            filter.Conditions.Add(Condition("name", FetchConditionOperator.Equal, "Contoso"));
            filter.Conditions.Add(Condition("statecode", FetchConditionOperator.In, 0, 1));
            filter.Conditions.Add(Condition("parentaccountid", FetchConditionOperator.Null));
            // This and filter is written as a bare filter element with no type attribute, as the
            // expected XML shows, while the outer or filter keeps type="or".
            var nested = new FetchFilter(FetchFilterType.And);
            nested.Conditions.Add(Condition("revenue", FetchConditionOperator.GreaterThan, 1000));
            filter.Filters.Add(nested);
            entity.Filter = filter;
            entity.LinkEntities.Add(new FetchLinkEntity("contact") { From = "parentcustomerid", To = "accountid", Alias = "c", LinkType = FetchLinkType.Outer });
            // Page count, page number, distinct and the paging cookie all become attributes of the
            // fetch element.
            var statement = new FetchStatement { Entity = entity, PageCount = 50, PageNumber = 2, PagingCookie = "cookie", Distinct = true };

            string xml = statement.ToString();

            // A single-valued condition carries its value in a value attribute. The in operator
            // writes one value element per item, and the null operator writes no value at all.
            Assert.Equal("<fetch mapping=\"logical\" count=\"50\" page=\"2\" distinct=\"true\" paging-cookie=\"cookie\">"
                + "<entity name=\"account\"><attribute name=\"accountid\" aggregate=\"count\" alias=\"total\" />"
                + "<order attribute=\"name\" descending=\"true\" />"
                + "<filter type=\"or\"><condition attribute=\"name\" operator=\"eq\" value=\"Contoso\" />"
                + "<condition attribute=\"statecode\" operator=\"in\"><value>0</value><value>1</value></condition>"
                + "<condition attribute=\"parentaccountid\" operator=\"null\" />"
                + "<filter><condition attribute=\"revenue\" operator=\"gt\" value=\"1000\" /></filter></filter>"
                + "<link-entity name=\"contact\" from=\"parentcustomerid\" to=\"accountid\" alias=\"c\" link-type=\"outer\" />"
                + "</entity></fetch>", xml);

            // Parsing and writing again must give the same string. The typed checks that follow
            // show that the aggregate, operator, link type and page number are restored as values,
            // not only as text.
            FetchStatement back = FetchStatement.FromXml(xml);
            Assert.Equal(xml, back.ToString());
            Assert.Equal(FetchAggregate.Count, back.Entity.Columns.Aggregate);
            Assert.Equal("total", back.Entity.Columns.Alias);
            // Index 1 is the statecode condition, so the in operator survived parsing.
            Assert.Equal(FetchConditionOperator.In, back.Entity.Filter.Conditions[1].ConditionOperator);
            Assert.Equal(FetchLinkType.Outer, back.Entity.LinkEntities[0].LinkType);
            Assert.Equal(2, back.PageNumber);
        }

        [Fact]
        public void ConditionValuesAreWrittenIndependentlyOfCultureAndListOperatorsUseElements()
        {
            // The culture is set on the current thread and restored in finally, so a failing
            // assertion cannot leave a comma decimal separator in place for later tests on this
            // thread.
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var filter = new FetchFilter(FetchFilterType.And);
                filter.Conditions.Add(Condition("a", FetchConditionOperator.Equal, 1.5m));
                filter.Conditions.Add(Condition("b", FetchConditionOperator.Equal, true));
                filter.Conditions.Add(Condition("c", FetchConditionOperator.On, new DateTime(2024, 3, 5, 14, 30, 0)));
                filter.Conditions.Add(Condition("d", FetchConditionOperator.In, 7));
                filter.Conditions.Add(Condition("e", FetchConditionOperator.Equal, 7.25));
                var entity = new FetchEntity("account") { Filter = filter };

                string xml = new FetchStatement { Entity = entity }.ToString();

                // Under that culture 1.5m would format as 1,5, so these expectations require
                // invariant formatting. Decimals and doubles use a point, true becomes 1, and a
                // date becomes year-month-dayThour:minute:second with no offset.
                Assert.Contains("<condition attribute=\"a\" operator=\"eq\" value=\"1.5\" />", xml);
                Assert.Contains("<condition attribute=\"b\" operator=\"eq\" value=\"1\" />", xml);
                Assert.Contains("<condition attribute=\"c\" operator=\"on\" value=\"2024-03-05T14:30:00\" />", xml);
                // A list operator writes value elements even when it holds only one value.
                Assert.Contains("<condition attribute=\"d\" operator=\"in\"><value>7</value></condition>", xml);
                Assert.Contains("<condition attribute=\"e\" operator=\"eq\" value=\"7.25\" />", xml);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void AnEntityWithoutANameIsRejected()
        {
            // In each document one element lacks a name attribute: first the entity, then a link
            // entity. Each must make FromXml throw XmlException instead of returning a partial
            // statement.
            Assert.Throws<XmlException>(() => FetchStatement.FromXml("<fetch><entity><all-attributes /></entity></fetch>"));
            Assert.Throws<XmlException>(() => FetchStatement.FromXml("<fetch><entity name=\"a\"><link-entity from=\"x\" /></entity></fetch>"));
        }
    }
}
