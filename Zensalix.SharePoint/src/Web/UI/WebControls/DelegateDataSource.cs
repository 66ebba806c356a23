/*
 * Implements an ASP.NET data source that hands select, update and delete to event handlers,
 * passing each one an argument object to fill. Its single view's ExecuteSelect raises Select and
 * then orders the handler's Results by the requested sort expression. ExecuteUpdate and
 * ExecuteDelete raise their events and return the ResultCount the handler set. When no handler is
 * attached, Results stays null and ResultCount stays zero.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web.UI;

namespace Zensalix.SharePoint.Web.UI.WebControls
{
    public delegate void DelegateSelectEventHandler(DelegateSelectArguments args);
    public delegate void DelegateUpdateEventHandler(DelegateUpdateArguments args);
    public delegate void DelegateDeleteEventHandler(DelegateDeleteArguments args);

    public class DelegateSelectArguments
    {
        public DelegateSelectArguments(DataSourceSelectArguments arguments)
        {
            Arguments = arguments;
        }

        public DataSourceSelectArguments Arguments { get; private set; }
        /// <summary>
        /// The Select handler fills this. If it is left null, the view returns null.
        /// </summary>
        public IEnumerable Results { get; set; }
    }

    public class DelegateUpdateArguments
    {
        public DelegateUpdateArguments(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            Keys = keys;
            Values = values;
            OldValues = oldValues;
        }

        public IDictionary Keys { get; private set; }
        public IDictionary Values { get; private set; }
        public IDictionary OldValues { get; private set; }
        /// <summary>
        /// The handler sets this to the number of rows changed, and ExecuteUpdate returns it. It
        /// stays 0 unless the handler sets it.
        /// </summary>
        public int ResultCount { get; set; }
    }

    public class DelegateDeleteArguments
    {
        public DelegateDeleteArguments(IDictionary keys)
        {
            Keys = keys;
        }

        public IDictionary Keys { get; private set; }
        public int ResultCount { get; set; }
    }

    /// <summary>
    /// A data source whose Select, Update and Delete events (wired in markup, e.g.
    /// OnSelect="GetProperties") call the page's handlers. The selected results are sorted by the
    /// sort expression of the select arguments ("Key", "Key DESC"), so a grid bound to it sorts
    /// even when the handler does not.
    /// </summary>
    public class DelegateDataSource : DataSourceControl
    {
        /// <summary>
        /// This is created on first request and then reused, so every view name gets the same view.
        /// </summary>
        private DelegateDataSourceView _view;

        public event DelegateSelectEventHandler Select;
        public event DelegateUpdateEventHandler Update;
        public event DelegateDeleteEventHandler Delete;

        protected override DataSourceView GetView(string viewName)
        {
            // The viewName argument is ignored.
            return _view ?? (_view = new DelegateDataSourceView(this));
        }

        private class DelegateDataSourceView : DataSourceView
        {
            private readonly DelegateDataSource _owner;

            public DelegateDataSourceView(DelegateDataSource owner) : base(owner, "DefaultView")
            {
                _owner = owner;
            }

            /// <summary>
            /// Returning true lets a bound grid offer column sorting and pass its SortExpression in
            /// the select arguments.
            /// </summary>
            public override bool CanSort { get { return true; } }
            public override bool CanUpdate { get { return true; } }
            public override bool CanDelete { get { return true; } }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                var args = new DelegateSelectArguments(arguments);
                if (_owner.Select != null) _owner.Select(args);
                // With no results or no sort expression, the handler's sequence is returned as it
                // is, unsorted.
                if (args.Results == null || string.IsNullOrEmpty(arguments.SortExpression)) return args.Results;

                // "Key DESC" sorts descending by Key; any other second word sorts ascending.
                var sort = arguments.SortExpression.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The first word names the property read from each item. For KeyValuePair items,
                // "Key" reads each pair's Key.
                Func<object, object> key = item => DataBinder.Eval(item, sort[0]);
                var items = args.Results.Cast<object>();
                // Example: "Key DESC" splits into ["Key", "DESC"] and orders descending, while
                // "Key" or "Key ASC" orders ascending. ToList carries out the sort before the
                // result is returned.
                return (sort.Length > 1 && sort[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? items.OrderByDescending(key)
                    : items.OrderBy(key)).ToList();
            }

            protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
            {
                var args = new DelegateUpdateArguments(keys, values, oldValues);
                if (_owner.Update != null) _owner.Update(args);
                // This is 0 when no handler is attached or the handler left it unset.
                return args.ResultCount;
            }

            protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
            {
                // The old values are not passed on, so the handler sees only the keys.
                var args = new DelegateDeleteArguments(keys);
                if (_owner.Delete != null) _owner.Delete(args);
                return args.ResultCount;
            }
        }
    }
}
