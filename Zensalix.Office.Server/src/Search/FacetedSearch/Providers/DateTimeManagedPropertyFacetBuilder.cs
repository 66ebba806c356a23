/*
 * Groups date-valued search results by calendar month. Each value gets a year-and-month key, and
 * each facet gets a display label plus a query filter covering that whole month. The label format
 * comes from configuration and is read once per instance.
 */
using System;
using System.Globalization;
namespace Zensalix.Office.Server.Search.FacetedSearch.Providers
{
    public class DateTimeManagedPropertyFacetBuilder : BaseManagedPropertyFacetBuilder<DateTime>
    {
        public const string MonthDisplayDateFormatKey = "MonthDisplayDateFormat";
        public const string DefaultMonthDisplayDateFormat = "MMMM, yyyy";
        public const string FilterStringDateFormat = "yyyy/MM/dd HH:mm:ss";

        private string _monthDisplayDateFormat;
        protected virtual string MonthDisplayDateFormat
        {
            get
            {
                // The format is cached after the first read. A missing Properties collection, or
                // an empty or absent value, falls back to DefaultMonthDisplayDateFormat.
                if (_monthDisplayDateFormat == null) _monthDisplayDateFormat = LoadMonthDisplayDateFormatFromConfiguration();
                return _monthDisplayDateFormat;
            }
        }

        protected string LoadMonthDisplayDateFormatFromConfiguration()
        {
            string format = Configuration.Properties == null ? null : Configuration.Properties[MonthDisplayDateFormatKey];
            if (string.IsNullOrEmpty(format)) return DefaultMonthDisplayDateFormat;
            return format;
        }

        public override bool SortByKey
        {
            get { return true; }
        }

        public override string[] GetKeys(DateTime value)
        {
            // The key is the year times 100 plus the month, so year 2010 and month 7 give 201007.
            // For four-digit years every key has six digits, so sorting the keys puts them in time
            // order.
            var key = (value.Year * 100) + value.Month;
            return new string[] { key.ToString() };
        }

        public override Facet CreateFacet(string key, DateTime value)
        {
            DateTime start = new DateTime(value.Year, value.Month, 1);
            // AddMonths rolls December over into January of the next year.
            DateTime end = start.AddMonths(1);
            // The start is included and the end is not, so an item stamped exactly at midnight on
            // the first of the month falls in this facet. The dates are written in the invariant
            // culture, whatever the server's culture.
            string filterString = string.Format("({0} >= '{1}' And {0} < '{2}')", ManagedPropertyName,
                start.ToString(FilterStringDateFormat, CultureInfo.InvariantCulture), end.ToString(FilterStringDateFormat, CultureInfo.InvariantCulture));
            // No culture is passed here, so month names follow the current thread culture, unlike
            // the filter dates.
            return new Facet(FacetedSearchContext, Configuration, key,
                value.ToString(MonthDisplayDateFormat), filterString);
        }
    }
}
