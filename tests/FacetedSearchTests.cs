/*
 * Tests Zensalix.Office.Server's faceted search against a sample farm and hand-made data. The
 * first test opens the farm, builds a FacetedSearchWebPart with its default facet provider
 * configurations, and runs a FacetedSearcher under a fake HttpContext whose k parameter is the
 * query. Each facet group is flattened to one line by Show. The other tests drive smaller pieces
 * directly: the editor's controls, single providers fed a one-column DataTable,
 * FacetedSearchContext's active keys through view state, the query text taken from k or from
 * posted advanced search fields, and SearchFacets' hidden scope inputs. Several tests replace
 * HttpContext.Current and leave it set, so any test that needs a request sets its own first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Xunit;
using Zensalix.Office.Server.Search.FacetedSearch;
using Zensalix.Office.Server.Search.FacetedSearch.Providers;
using Zensalix.Office.Server.Web.UI.UserControls;
using Zensalix.Office.Server.Web.UI.WebParts;

namespace Zensalix.Tests
{
    /// <summary>Zensalix.Office.Server's faceted search over the sample farm's documents, its editor, and the rules of its facets.</summary>
    public class FacetedSearchTests
    {
        /// <summary>
        /// Single throws when no configuration, or more than one, has this display name, so a test
        /// fails at once if the defaults change.
        /// </summary>
        private static FacetProviderConfiguration Configuration(FacetedSearchWebPart part, string displayName)
        {
            return part.FacetProviderConfigurations.Single(c => c.DisplayName == displayName);
        }

        /// <summary>
        /// For example "Author: Carol O'Neil 1*": facets appear in the group's order, each with its
        /// count, and a star marks an active facet.
        /// </summary>
        private static string Show(FacetGroup group)
        {
            return group.DisplayName + ": " + string.Join(", ", group.Facets.Select(f => f.DisplayName + " " + f.Count + (f.IsActive ? "*" : "")));
        }

        private static IEnumerable<string> Search(FacetedSearchWebPart part, FacetedSearchContext context, string k)
        {
            // k goes into the query string unencoded, so it must not contain & or #. The searcher
            // receives k only through this request, so HttpContext.Current must be set before the
            // searcher is built.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1:8080/projects/default.aspx", "k=" + k), new HttpResponse(TextWriter.Null));
            // The row limit is copied from the part because the searcher receives only the
            // configurations.
            var searcher = new FacetedSearcher(context, part.FacetProviderConfigurations) { FacetResultsRowLimit = part.FacetResultsRowLimit };
            return searcher.Execute().Select(Show).ToList();
        }

        /// <summary>
        /// Each value becomes one row of a single column; DBNull.Value yields a row with no value.
        /// </summary>
        private static DataTable Results(string column, Type type, params object[] values)
        {
            var table = new DataTable();
            table.Columns.Add(column, type);
            foreach (var value in values) table.Rows.Add(value);
            return table;
        }

        [Fact]
        public void GroupsCountTheDocumentsOfTheQueryAndActiveFacetsNarrowEveryGroup()
        {
            TestFarm.Open();
            var part = new FacetedSearchWebPart();
            var context = new FacetedSearchContext();
            // For "budget", five documents match. Each group's counts add up to 5, except Document
            // Type: there All Documents counts all five, and the other facets count only their own
            // types (2 + 1 + 1).
            Assert.Equal(new[]
            {
                "Author: Alice Admin 1, Bob Reader 1, Carol O'Neil 2, Dan Brown 1",
                "Last Modified: March 2009 3, April 2009 2",
                "Document Type: All Documents 5, Excel Documents 2, PowerPoint Documents 1, PDF Documents 1",
                "Content Type: Document 1, Financial Report 3, Meeting Notes 1",
                "Site: Projects 2, Zensalix Home 3"
            }, Search(part, context, "budget"));

            // As the next result shows, "f3" is the key of the Excel Documents facet. With active
            // facets in two groups, every group counts only the one document that matches both.
            // Facets left with no documents disappear, and active facets keep their star.
            context.AddActiveFacet(Configuration(part, "Document Type").ID, "f3");
            context.AddActiveFacet(Configuration(part, "Author").ID, "Carol O'Neil");
            Assert.Equal(new[]
            {
                "Author: Carol O'Neil 1*",
                "Last Modified: March 2009 1",
                "Document Type: All Documents 1, Excel Documents 1*",
                "Content Type: Financial Report 1",
                "Site: Projects 1"
            }, Search(part, context, "budget"));

            // An empty k yields no groups at all, even while the context still holds active
            // facets.
            Assert.Empty(Search(part, context, ""));
        }

        /// <summary>The editor's controls, made here as its page would make them.</summary>
        private class Editor : FacetedSearchEditor
        {
            public Editor(FacetedSearchWebPart part)
            {
                // These protected controls would come from the editor's markup. They are set
                // before WebPartToEdit so that SyncChanges and ApplyChanges find them.
                txtFacetResultsRowLimit = new TextBox();
                txtFacetProvidersXml = new TextBox();
                cbxDebugPanel = new CheckBox();
                WebPartToEdit = part;
            }

            public TextBox RowLimit { get { return txtFacetResultsRowLimit; } }
            public TextBox ProvidersXml { get { return txtFacetProvidersXml; } }
            public CheckBox DebugPanel { get { return cbxDebugPanel; } }
        }

        [Fact]
        public void EditorRoundTripsTheSettingsKeepsARowLimitThatIsNoNumberAndRefusesInvalidXml()
        {
            var part = new FacetedSearchWebPart();
            var ids = part.FacetProviderConfigurations.Select(c => c.ID).ToList();
            var editor = new Editor(part);
            // SyncChanges fills the controls from the part's defaults: a row limit of 500, the
            // debug panel off, and the providers serialized as XML.
            editor.SyncChanges();
            Assert.Equal("500", editor.RowLimit.Text);
            Assert.False(editor.DebugPanel.Checked);

            var xml = XElement.Parse(editor.ProvidersXml.Text);
            // Removes the entry whose DisplayName child is "Site". The match uses local names, so
            // the serializer's namespace plays no part.
            xml.Elements().Single(e => e.Elements().Any(p => p.Name.LocalName == "DisplayName" && p.Value == "Site")).Remove();
            editor.ProvidersXml.Text = xml.ToString();
            editor.RowLimit.Text = "many";
            editor.DebugPanel.Checked = true;
            // "many" is not a number, yet ApplyChanges still returns true: the part keeps its row
            // limit of 500 but takes the check box. Site was the fifth configuration, so the
            // remaining four keep their IDs in their old order.
            Assert.True(editor.ApplyChanges());
            Assert.Equal(500, part.FacetResultsRowLimit);
            Assert.True(part.EnableDebugPanel);
            Assert.Equal(ids.Take(4), part.FacetProviderConfigurations.Select(c => c.ID));
            // Provider properties written in the XML, such as f2_FileExtensions, survive the round
            // trip.
            Assert.Equal("doc,docx,dot", Configuration(part, "Document Type").Properties["f2_FileExtensions"]);

            // The tag is never closed. ApplyChanges throws SerializationException instead of
            // returning false, and the part keeps the four configurations from the last successful
            // apply.
            editor.ProvidersXml.Text = "<FacetProviderConfigurationCollection";
            Assert.Throws<SerializationException>(() => editor.ApplyChanges());
            Assert.Equal(4, part.FacetProviderConfigurations.Count);
        }

        [Fact]
        public void DateFacetsAreWholeCalendarMonthsInMonthOrder()
        {
            var provider = Configuration(new FacetedSearchWebPart(), "Last Modified").GetFacetProvider(new FacetedSearchContext());
            // Of the five rows, the DBNull one is skipped. The first and last second of December
            // 2009 both fall in December, so the facets are 200903 1, 200912 2 and 201001 1, keyed
            // yyyyMM and ordered by key.
            var facets = provider.GetFacets(Results("Write", typeof(DateTime),
                new DateTime(2010, 1, 1), new DateTime(2009, 12, 31, 23, 59, 59), DBNull.Value, new DateTime(2009, 12, 1), new DateTime(2009, 3, 5)));
            Assert.Equal(new[] { "200903 1", "200912 2", "201001 1" }, facets.Select(f => f.Key + " " + f.Count));
            Assert.Equal("December 2009", facets[1].DisplayName);
            // The filter is a half-open month range: it runs from the first at midnight up to, but
            // not including, the next month's first. So 23:59:59 on the 31st is inside and 1
            // January 2010 is outside.
            Assert.Equal("(Write >= '2009/12/01 00:00:00' And Write < '2010/01/01 00:00:00')", facets[1].FilterString);

            var culture = Thread.CurrentThread.CurrentCulture;
            // th-TH uses the Thai Buddhist calendar, which would change the year in a
            // culture-dependent format. The filter must come out identical, and finally restores
            // the thread's culture for the tests that follow.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.Equal(facets[1].FilterString, provider.GetFacets(Results("Write", typeof(DateTime), new DateTime(2009, 12, 1)))[0].FilterString);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private class ByCountBuilder : StringArrayManagedPropertyFacetBuilder
        {
            /// <summary>
            /// Turning SortByKey off makes the builder order facets by count, which the last
            /// assertion of the next test checks.
            /// </summary>
            public override bool SortByKey { get { return false; } }
        }

        [Fact]
        public void TextFacetsSkipExcludedKeysCountAResultOnceQuoteTheKeyAndSortByKeyOrCount()
        {
            var part = new FacetedSearchWebPart();
            var contentTypes = Configuration(part, "Content Type").GetFacetProvider(new FacetedSearchContext()).GetFacets(Results("ContentType", typeof(string[]),
                new[] { "Report", "application/pdf" }, new[] { "memo", "text/plain", "memo" }, new[] { "Folder" }, new[] { "O'Neil's Notes", "Folders" }, new[] { "Report" }));
            // "application/pdf", "text/plain" and "Folder" are excluded, but "Folders" is kept, so
            // exclusion matches whole keys only. "memo" appears twice in one row yet counts 1,
            // because a result counts once per key. The sort ignores case: an ordinal sort would
            // put "memo" last.
            Assert.Equal(new[] { "Folders 1", "memo 1", "O'Neil's Notes 1", "Report 2" }, contentTypes.Select(f => f.Key + " " + f.Count));
            // The apostrophes in the key are doubled inside the quoted filter value.
            Assert.Equal("(ContentType = 'O''Neil''s Notes')", contentTypes[2].FilterString);

            var authors = Configuration(part, "Author").GetFacetProvider(new FacetedSearchContext()).GetFacets(Results("Author", typeof(string), "Cy", "Bo", "Al", "Bo"));
            Assert.Equal(new[] { "Al", "Bo", "Cy" }, authors.Select(f => f.Key));
            var byCount = new ByCountBuilder { FacetedSearchContext = new FacetedSearchContext(), Configuration = Configuration(part, "Author") };
            // Bo has 2 and leads the list. The tie between Al and Cy comes out in key order, not
            // in input order, where Cy came first.
            Assert.Equal(new[] { "Bo", "Al", "Cy" }, byCount.GetFacets(new[] { "Cy", "Bo", "Al", "Bo" }.Select(a => new[] { a })).Select(f => f.Key));
        }

        [Fact]
        public void GroupsKeepTheFirstFacetsAndCutLongNames()
        {
            var configuration = new FacetProviderConfiguration { DisplayName = "Author", MaxFacetsToDisplay = 2, MaxCharactersToDisplay = 5 };
            var context = new FacetedSearchContext();
            context.AddActiveFacet(configuration.ID, "Bartholomew");
            // Facets get counts 1, 2 and 3 in input order. Bartholomew is made active before the
            // facets are created.
            var group = new FacetGroup(configuration, new[] { "Ann", "Bartholomew", "Cy" }.Select((k, i) => new Facet(context, configuration, k, k, "filter " + k) { Count = i + 1 }));
            // Only the first two facets are kept, so Cy is dropped. Names longer than five
            // characters are cut to their first five plus "...", so "Ann" stays whole.
            Assert.Equal("Author: Ann 1, Barth... 2*", Show(group));
            // Only the display name is cut; the key and the filter keep the full name.
            Assert.Equal("Bartholomew filter Bartholomew", group.Facets[1].Key + " " + group.Facets[1].FilterString);
        }

        [Fact]
        public void ContextAddsAndRemovesKeysAndKeepsThemThroughViewState()
        {
            var configuration = new FacetProviderConfiguration();
            Func<FacetedSearchContext, string, bool> isActive = (c, key) => new Facet(c, configuration, key, key, null).IsActive;
            var context = new FacetedSearchContext();
            context.AddActiveFacet(configuration.ID, "a_b");
            context.AddActiveFacet(configuration.ID, "a_b");
            context.AddActiveFacet(configuration.ID, "c");
            context.RemoveActiveFacet(configuration.ID, "a_b");
            // "a_b" was added twice, so one removal leaves it active; the second removal clears
            // it.
            Assert.True(isActive(context, "a_b"));
            context.RemoveActiveFacet(configuration.ID, "a_b");
            Assert.False(isActive(context, "a_b"));

            var viewState = new StateBag();
            context.SaveToViewState(viewState);
            var formatter = new ObjectStateFormatter();
            var posted = new StateBag();
            // The saved value goes through ObjectStateFormatter and back into a fresh StateBag, as
            // it would on a postback.
            posted[FacetedSearchContext.ViewStateKey] = formatter.Deserialize(formatter.Serialize(viewState[FacetedSearchContext.ViewStateKey]));
            var loaded = FacetedSearchContext.LoadFromViewState(posted);
            Assert.True(isActive(loaded, "c"));
            Assert.False(isActive(loaded, "a_b"));

            loaded.RemoveActiveFacet(configuration.ID, "c");
            loaded.SaveToViewState(viewState);
            // After the last key is removed, the saved view state value is an empty Hashtable
            // rather than missing.
            Assert.Empty((Hashtable)viewState[FacetedSearchContext.ViewStateKey]);
        }

        /// <summary>A request for the search page with k and, when form is given, that form posted.</summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly byte[] _form;

            /// <summary>
            /// k is URL-encoded into the query string, unlike in Search, so quotes and spaces reach
            /// the request intact.
            /// </summary>
            public Request(string k, string form) : base("default.aspx", "k=" + HttpUtility.UrlEncode(k), TextWriter.Null)
            {
                _form = form == null ? null : Encoding.ASCII.GetBytes(form);
            }

            /// <summary>
            /// With a form, the request becomes a POST whose body is preloaded. The content type
            /// and length headers below are what let HttpRequest.Form parse that body.
            /// </summary>
            public override string GetHttpVerbName() { return _form == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return _form; }
            public override bool IsEntireEntityBodyIsPreloaded() { return _form != null; }

            public override string GetKnownRequestHeader(int index)
            {
                if (_form != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (_form != null && index == HeaderContentLength) return _form.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }

        private static string Query(string k, string form)
        {
            return FacetedSearcher.GetQueryRetriever(new HttpContext(new Request(k, form))).QueryText;
        }

        [Fact]
        public void QueryIsTheKParameterUnlessAdvancedSearchFieldsArePosted()
        {
            const string keywords = "budget \"annual plan\" -draft O'Neil";
            // Bare words and the quoted phrase are each double-quoted and joined by AND, "-draft"
            // becomes AND NOT, and the apostrophe in O'Neil is doubled for the quoted CONTAINS
            // string.
            Assert.Equal("CONTAINS('\"budget\" AND \"annual plan\" AND NOT \"draft\" AND \"O''Neil\"')", Query(keywords, null));
            // The advanced search fields are posted but blank: "+" decodes to a space and NotQ is
            // empty. So k is still used.
            Assert.Equal(Query(keywords, null), Query(keywords, "ctl00%24m%24ASB_TQS_AndQ_tb=+&ctl00%24m%24ASB_TQS_NotQ_tb="));
            // Once a field holds text, k is ignored. The fields are matched by the part of the
            // name after "$", whatever the prefix. Or words are grouped in parentheses, the
            // padding around NotQ is trimmed, and the output order is And, phrase, Or, Not.
            Assert.Equal("CONTAINS('\"budget\" AND \"annual plan\" AND (\"alpha\" OR \"beta\") AND NOT \"draft\"')", Query("ignored",
                "a%24ASB_TQS_AndQ_tb=budget&a%24ASB_TQS_PhraseQ_tb=annual+plan&a%24ASB_TQS_OrQ_tb=alpha+beta&a%24ASB_TQS_NotQ_tb=+draft+"));
            // An empty k with no posted fields yields no query text at all.
            Assert.Null(Query("", null));
        }

        /// <summary>The search facets control's fields, made here as its markup would make them.</summary>
        private class Facets : SearchFacets
        {
            public Facets()
            {
                // These protected fields would come from the control's markup. ScopeFields renders
                // the placeholder that Page_PreRender fills.
                ASB_TQS_AndQ_tb = new HiddenField();
                phScopeHiddenFields = new PlaceHolder();
                debugPanel = new Panel();
            }

            public string ScopeFields
            {
                get
                {
                    var writer = new StringWriter();
                    phScopeHiddenFields.RenderControl(new HtmlTextWriter(writer));
                    return writer.ToString();
                }
            }
        }

        [Fact]
        public void PostedScopeFieldsComeBackAsHiddenInputsWithTheirNamesEncoded()
        {
            HttpContext.Current = null;
            var page = new Page();
            // The posted field decodes to "ctl00$m$ASB_SS_scb_R&D=1"; its name contains an
            // ampersand.
            HttpContext.Current = new HttpContext(new Request("budget", "ctl00%24m%24ASB_SS_scb_R%26D=1"));
            // No page life cycle runs in this test, so the page is given the request through
            // SetContext, and Page_PreRender is called by hand.
            Pages.Call(page, "SetContext", HttpContext.Current);
            var part = new FacetedSearchWebPart();
            page.Controls.Add(part);
            var facets = new Facets();
            part.Controls.Add(facets);
            Pages.Call(facets, "Page_PreRender", facets, EventArgs.Empty);
            // The posted scope field comes back as a hidden input whose id and name are its posted
            // name, with & HTML-encoded, and whose value is the posted value.
            Assert.Equal("<input id=\"ctl00$m$ASB_SS_scb_R&amp;D\" name=\"ctl00$m$ASB_SS_scb_R&amp;D\" type=\"hidden\" value=\"1\" />", facets.ScopeFields);
        }
    }
}
