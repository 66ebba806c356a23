/*
 * Test helpers that open a page or control after the test farm has been reset, call its non-public
 * handlers through reflection, and read the results back either through a DelegateDataSource view
 * or from the saved farm file. Open must come first, since it sets HttpContext.Current for the
 * request URL; Add, Select, Update and Delete then act on the object it returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using Microsoft.SharePoint.WebControls;
using Zensalix.SharePoint.Web.UI.WebControls;

namespace Zensalix.Tests
{
    /// <summary>
    /// Drives pages and user controls as their markup joins them: a DelegateDataSource whose
    /// events call the handlers, and the Add button's click.
    /// </summary>
    public static class Pages
    {
        /// <summary>A page or control of the request for the URL; pages are made before the request, as Mono's need.</summary>
        public static T Open<T>(string url, Action<XElement> edit = null)
        {
            TestFarm.Open(edit);
            HttpContext.Current = null;
            var page = Activator.CreateInstance<T>();
            // Only the URL matters here; the file name and query are empty and the response writes
            // to a StringWriter that is never read.
            HttpContext.Current = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
            return page;
        }

        public static object Call(object target, string method, params object[] arguments)
        {
            try
            {
                // The method is found by the runtime types of the arguments, among non-public
                // instance methods only, so no argument may be null.
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, arguments.Select(a => a.GetType()).ToArray(), null).Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping lets tests catch the handler's own exception, such as the
                // HttpException carrying 403.
                throw e.InnerException;
            }
        }

        public static void Add(object page, string key, string value)
        {
            // The text box fields are replaced with new ones holding the key and value, so the
            // page need not have built its controls.
            page.GetType().GetField("txtKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, new InputFormTextBox { Text = key });
            page.GetType().GetField("txtValue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, new InputFormTextBox { Text = value });
            Call(page, "btnAdd_Click", page, EventArgs.Empty);
        }

        public static DataSourceView Source(object page)
        {
            var source = new DelegateDataSource();
            // Each event is bound to the page's handler by name; CreateDelegate throws if no
            // matching method is found.
            source.Select += (DelegateSelectEventHandler)Delegate.CreateDelegate(typeof(DelegateSelectEventHandler), page, "GetProperties");
            source.Update += (DelegateUpdateEventHandler)Delegate.CreateDelegate(typeof(DelegateUpdateEventHandler), page, "UpdateProperty");
            source.Delete += (DelegateDeleteEventHandler)Delegate.CreateDelegate(typeof(DelegateDeleteEventHandler), page, "DeleteProperty");
            return ((IDataSource)source).GetView(string.Empty);
        }

        public static string[] Select(object page, string sortExpression = "Key")
        {
            IEnumerable results = null;
            // results is set in the callback and read right after Select returns, so a callback
            // that has not yet run leaves it null.
            Source(page).Select(new DataSourceSelectArguments(sortExpression), r => results = r);
            return results.Cast<KeyValuePair<string, string>>().Select(p => p.Key + "=" + p.Value).ToArray();
        }

        public static int Update(object page, string key, string value, string oldValue)
        {
            var count = -1;
            // The three dictionaries are the keys, the new values and the old values. Returning
            // false when an exception is passed lets it propagate, and count stays -1 if the
            // callback never runs.
            Source(page).Update(new OrderedDictionary { { "Key", key } }, new OrderedDictionary { { "Value", value } }, new OrderedDictionary { { "Value", oldValue } },
                (affected, e) => { count = affected; return e == null; });
            return count;
        }

        public static int Delete(object page, string key)
        {
            var count = -1;
            // A delete passes the key and an empty set of old values; count reports the affected
            // rows.
            Source(page).Delete(new OrderedDictionary { { "Key", key } }, new OrderedDictionary(), (affected, e) => { count = affected; return e == null; });
            return count;
        }

        public static string[] SavedProperties(string element, string title = null)
        {
            // Reads the saved farm file rather than objects in memory, so it proves the change was
            // persisted. It takes the first element with that name, filtered by Title when one is
            // given, and sorts the pairs as text.
            return XDocument.Load(TestFarm.FarmFile).Root.DescendantsAndSelf(element).First(e => title == null || (string)e.Attribute("Title") == title).Elements("Property")
                .Select(p => p.Attribute("Key").Value + "=" + p.Attribute("Value").Value).OrderBy(p => p).ToArray();
        }
    }
}
