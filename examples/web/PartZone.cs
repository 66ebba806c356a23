// The host's part of a SharePoint web part page for the example pages (README.md). Mono's
// System.Web has no WebPartManager or EditorZone, and a web part cannot render itself there, so
// this zone plays them: it holds the parts declared inside it, renders each part's child
// controls, keeps the parts' [Personalizable] values between requests (in application state),
// connects a provider part
// to a consumer part, and in edit mode (?edit=1) shows each part's [WebBrowsable] properties and
// its CreateEditorParts() with an Apply button.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Zensalix.SharePoint.Web.UI.WebParts;

namespace Zensalix.Examples.Web
{
    [ParseChildren(false)]
    public class PartZone : Control, INamingContainer
    {
        private readonly List<EditorPart> _editorParts = new List<EditorPart>();
        private readonly List<Tuple<WebPart, PropertyInfo, TextBox>> _browsable = new List<Tuple<WebPart, PropertyInfo, TextBox>>();
        private readonly Label _error = new Label { ForeColor = System.Drawing.Color.Red };
        private WebPart[] _parts;

        /// <summary>Pairs of part IDs, "provider:consumer", separated by commas.</summary>
        public string Connections { get; set; }

        private bool EditMode { get { return Page.Request.QueryString["edit"] == "1"; } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _parts = Controls.OfType<WebPart>().ToArray();
            foreach (var part in _parts)
                foreach (var property in Personalizable(part))
                {
                    var value = Page.Application[Key(part, property)];
                    if (value != null) property.SetValue(part, value, null);
                }
            if (!EditMode) return;

            foreach (var part in _parts)
            {
                foreach (var property in part.GetType().GetProperties().Where(p => p.IsDefined(typeof(WebBrowsableAttribute), true)))
                {
                    var textBox = new TextBox { ID = part.ID + "_" + property.Name, Columns = 60 };
                    _browsable.Add(Tuple.Create(part, property, textBox));
                    Controls.Add(new LiteralControl("<p>" + part.ID + ": " + property.Name + " "));
                    Controls.Add(textBox);
                    Controls.Add(new LiteralControl("</p>"));
                }
                // Called by reflection: a direct call binds to WebPart.CreateEditorParts, which Mono lacks.
                if (!(part is WebEditableWebPart)) continue;
                foreach (EditorPart editorPart in (EditorPartCollection)typeof(WebEditableWebPart).GetMethod("CreateEditorParts").Invoke(part, null))
                {
                    editorPart.ID = part.ID + "_" + editorPart.ID;
                    _editorParts.Add(editorPart);
                    Controls.Add(new LiteralControl("<h3>" + editorPart.Title + "</h3>"));
                    Controls.Add(editorPart);
                }
            }
            var apply = new Button { ID = "Apply", Text = "Apply" };
            apply.Click += Apply;
            Controls.Add(apply);
            Controls.Add(_error);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (EditMode && !Page.IsPostBack) SyncChanges();
            Page.PreRenderComplete += Connect;
            Page.PreRenderComplete += (sender, args) => Keep();
        }

        private void SyncChanges()
        {
            foreach (var editorPart in _editorParts) editorPart.SyncChanges();
            foreach (var browsable in _browsable)
                browsable.Item3.Text = Convert.ToString(browsable.Item2.GetValue(browsable.Item1, null));
        }

        private void Apply(object sender, EventArgs e)
        {
            try
            {
                // An editor that refuses its input (ApplyChanges false) shows why and nothing is kept.
                if (!_editorParts.All(editorPart => editorPart.ApplyChanges())) return;
                foreach (var browsable in _browsable)
                    browsable.Item2.SetValue(browsable.Item1, TypeDescriptor.GetConverter(browsable.Item2.PropertyType).ConvertFromString(browsable.Item3.Text), null);
            }
            catch (Exception ex)
            {
                _error.Text = ex.Message;
                return;
            }
            Keep();
            Page.Response.Redirect(Page.Request.RawUrl);
        }

        /// <summary>
        /// Keeps the parts' personalizable values for the next request, unless an edit was refused
        /// half applied; a default a part builds on first use is kept too.
        /// </summary>
        private void Keep()
        {
            if (_error.Text.Length > 0) return;
            foreach (var part in _parts)
                foreach (var property in Personalizable(part))
                    Page.Application[Key(part, property)] = property.GetValue(part, null);
        }

        /// <summary>Hands each provider's connection point to the consumer method that takes its type.</summary>
        private void Connect(object sender, EventArgs e)
        {
            foreach (var connection in (Connections ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ids = connection.Split(':');
                var provider = _parts.First(p => p.ID == ids[0].Trim());
                var consumer = _parts.First(p => p.ID == ids[1].Trim());
                foreach (var provide in provider.GetType().GetMethods().Where(m => m.GetParameters().Length == 0 && m.ReturnType.IsInterface))
                {
                    var consume = consumer.GetType().GetMethods().FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { provide.ReturnType }));
                    if (consume != null) consume.Invoke(consumer, new[] { provide.Invoke(provider, null) });
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!EditMode) writer.Write("<p><a href=\"?edit=1\">Edit page</a></p>");
            foreach (Control control in Controls)
            {
                var part = control as Part;
                if (part == null)
                {
                    control.RenderControl(writer);
                    continue;
                }
                writer.Write("<div class=\"ms-WPBody\" id=\"{0}\">", part.ClientID);
                if (part is WebPart) writer.Write("<h2>{0}</h2>", part.Title);
                foreach (Control child in part.Controls) child.RenderControl(writer);
                writer.Write("</div>");
            }
        }

        private static IEnumerable<PropertyInfo> Personalizable(WebPart part)
        {
            return part.GetType().GetProperties().Where(p => p.IsDefined(typeof(PersonalizableAttribute), true));
        }

        private string Key(WebPart part, PropertyInfo property)
        {
            return Page.Request.Path + "|" + part.ID + "|" + property.Name;
        }
    }
}
