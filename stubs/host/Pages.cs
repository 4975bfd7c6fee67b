// Stand-in for the host's pages: a sign-in stand-in (a cookie names the signed-in contact), the
// page that shows a stored content item's display control, and the page that edits its settings
// through the part's ConfigPage (Validate, then store).
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi.Business.ContentManagement;
using Asi.Web.UI.WebControls;
using McGladrey.Library;

namespace WvHost
{
    /// <summary>Sets the request's user from the sign-in cookie.</summary>
    public class SignInModule : IHttpModule
    {
        public const string CookieName = "wvSignedIn";

        public void Init(HttpApplication app)
        {
            app.AuthenticateRequest += (s, e) =>
            {
                var id = app.Request.Cookies[CookieName]?.Value;
                if (!string.IsNullOrEmpty(id))
                    app.Context.User = new GenericPrincipal(new GenericIdentity(id), new string[0]);
            };
        }

        public void Dispose() { }
    }

    /// <summary>A stored content item: its part and its settings object.</summary>
    public static class ContentStore
    {
        public static string Part(Guid key) =>
            Transform.ToType(MData.ExecuteScalar("select Part from dbo.ContentItem where ContentKey = @key", CommandType.Text,
                MData.NewSqlParameter("@key", SqlDbType.VarChar, 36, key.ToString())), "");

        public static Type SettingsType(string part) => typeof(IXREMEX.wvSuite.Models.Helper).Assembly.GetType($"IXREMEX.{part}.CommonClass", true);

        public static ContentItem Load(Guid key)
        {
            string part = Part(key);
            string xml = Transform.ToType(MData.ExecuteScalar("select Settings from dbo.ContentItem where ContentKey = @key", CommandType.Text,
                MData.NewSqlParameter("@key", SqlDbType.VarChar, 36, key.ToString())), "");
            var type = SettingsType(part);
            var item = (ContentItem)new DataContractSerializer(type).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            item.ContentItemKey = key;
            return item;
        }

        public static void Save(ContentItem item)
        {
            var ms = new MemoryStream();
            new DataContractSerializer(item.GetType()).WriteObject(ms, item);
            MData.ExecuteNonQuery("update dbo.ContentItem set Settings = @settings where ContentKey = @key", CommandType.Text,
                MData.NewSqlParameter("@settings", SqlDbType.Text, Encoding.UTF8.GetString(ms.ToArray())),
                MData.NewSqlParameter("@key", SqlDbType.VarChar, 36, item.ContentItemKey.ToString()));
        }

        /// <summary>The part's control of that kind (Display or Config) under ~/iParts/McGladrey/wvSuite/part/.</summary>
        public static string ControlPath(HttpServerUtility server, string part, string kind)
        {
            string folder = $"~/iParts/McGladrey/wvSuite/{part}/";
            string file = Directory.GetFiles(server.MapPath(folder), kind + "*.ascx").Select(Path.GetFileName).First();
            return folder + file;
        }
    }

    /// <summary>Part.aspx?key=...: the display control with the stored settings; design=1 for design mode.</summary>
    public class PartPage : Page
    {
        protected PlaceHolder Holder;
        protected Literal PanelTitle;
        private iPartDisplayBase _display;

        protected override void OnInit(EventArgs e)
        {
            var key = new Guid(Request.QueryString["key"]);
            var settings = ContentStore.Load(key);
            string part = ContentStore.Part(key);
            var display = (iPartDisplayBase)LoadControl(ContentStore.ControlPath(Server, part, "Display"));
            display.ID = "part";
            display.ContentItemKey = key;
            display.IsContentDesignMode = Request.QueryString["design"] == "1";
            foreach (var p in settings.GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(DataMemberAttribute), true).Any()))
            {
                var target = display.GetType().GetProperty(p.Name);
                if (target == null || !target.CanWrite) continue;
                object value = p.GetValue(settings);
                if (value is string[] many && target.PropertyType == typeof(string)) value = string.Join(",", many);
                if (value != null && !target.PropertyType.IsInstanceOfType(value)) continue;
                target.SetValue(display, value);
            }
            Holder.Controls.Add(display);
            _display = display;
            base.OnInit(e);
        }

        // Mono's SqlDataSourceView.LoadViewState takes its parameter collections to exist; they are
        // made on first use, so they are made before view state is loaded.
        protected override void OnInitComplete(EventArgs e)
        {
            base.OnInitComplete(e);
            foreach (var source in DataSources(this))
                _ = new[] { source.SelectParameters, source.InsertParameters, source.UpdateParameters, source.DeleteParameters };
        }

        /// <summary>The panel header: the part's title, where the part shows it; kept over postbacks
        /// (the literal's view state), as parts set it on the first request.</summary>
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            if (_display.ShowTitle) PanelTitle.Text = "<h2>" + HttpUtility.HtmlEncode(_display.PartTitle) + "</h2>";
        }

        // Mono's SqlDataSource takes SqlClient for an empty provider name, whatever web.config maps:
        // the parts' data sources are pointed at MariaDB before their commands run (those of the
        // markup at Load, those a part adds in its own Load at LoadComplete).
        protected override void OnLoad(EventArgs e)
        {
            UseMariaDb(this);
            base.OnLoad(e);
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            UseMariaDb(this);
            base.OnLoadComplete(e);
        }

        private static void UseMariaDb(Control control)
        {
            foreach (var source in DataSources(control).Where(s => string.IsNullOrEmpty(s.ProviderName)))
                source.ProviderName = "MySqlConnector";
        }

        private static System.Collections.Generic.IEnumerable<SqlDataSource> DataSources(Control control) =>
            (control is SqlDataSource source ? new[] { source } : new SqlDataSource[0])
                .Concat(control.Controls.Cast<Control>().SelectMany(DataSources));
    }

    /// <summary>Edit.aspx?key=...: the part's settings editor; Save runs PreCommit and Validate, then stores.</summary>
    public class EditPage : Page
    {
        protected PlaceHolder Holder;
        protected Label Message;
        private iPartEditBase _editor;

        protected override void OnInit(EventArgs e)
        {
            var key = new Guid(Request.QueryString["key"]);
            _editor = (iPartEditBase)LoadControl(ContentStore.ControlPath(Server, ContentStore.Part(key), "Config"));
            _editor.ID = "editor";
            _editor.ContentItem = ContentStore.Load(key);
            Holder.Controls.Add(_editor);
            base.OnInit(e);
        }

        protected void SaveClick(object sender, EventArgs e)
        {
            var result = _editor.Commit();
            if (!result.IsSuccessful)
            {
                Message.Text = HttpUtility.HtmlEncode(result.Message);
                return;
            }
            ContentStore.Save(_editor.ContentItem);
            Message.Text = "Saved.";
        }
    }

    /// <summary>Default.aspx: sign in as a sample user and open the stored content items.</summary>
    public class HomePage : Page
    {
        protected Literal Items;
        protected TextBox SignInId;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var sb = new StringBuilder("<p>Signed in as: " + HttpUtility.HtmlEncode(IMIS.GetLoggedInID()) + "</p><ul>");
            using (var t = MData.ReadQuery("select ContentKey, Part, Title from dbo.ContentItem order by Part, Title"))
                foreach (DataRow r in t.Rows)
                {
                    string key = r["ContentKey"].ToString();
                    sb.AppendFormat("<li>{0}: {1} &mdash; <a href=\"Part.aspx?key={2}\">display</a> | <a href=\"Part.aspx?key={2}&amp;design=1\">design</a> | <a href=\"Edit.aspx?key={2}\">settings</a></li>",
                        HttpUtility.HtmlEncode(r["Part"]), HttpUtility.HtmlEncode(r["Title"]), key);
                }
            Items.Text = sb.Append("</ul>").ToString();
        }

        protected void SignInClick(object sender, EventArgs e)
        {
            Response.Cookies.Add(new HttpCookie(SignInModule.CookieName, SignInId.Text.Trim()));
            Response.Redirect("~/Default.aspx", false);
        }
    }
}
